/*
 * A cell block that adds its power to the core on attach and takes it away on detach. Through
 * those calls, the core's power check reruns each time. The core then sets the UsedPower bar's
 * height through PowerUsed, and the bar is shown empty on spawn and reset on detach.
 */
using fentevo.Blockships.Controllers;
using UnityEngine;
using UtilsConstants = fentevo.Blockships.Utils.Constants;

namespace fentevo.Blockships.Entities
{
    public class Power : Block
    {
        public float power = 10.0f; //Power this block provides
        public AudioClip PowerUp;
        public AudioClip PowerDown;
        public SpriteRenderer UsedPower;
        /// <summary>
        /// A Y scale of 0 means the used-power bar starts empty on spawn.
        /// </summary>
        private readonly Vector3 fullPower = new Vector3(1, 0, 1);

        public override void Start()
        {
            base.Start();
        }

        public override void Update()
        {
            base.Update();
        }

        public override void _Attach()
        {
            base._Attach();
            Core._AddPower(this);

            try
            {
                GetComponent<Animator>().SetInteger(UtilsConstants.Player, CorePlayer);
            }
            catch { }
        }

        public override bool IsActive()
        {
            return isActiveAndEnabled;
        }

        public override void _Detatch()
        {
            base._Detatch();
            // After _RemovePower drops this cell from the core's list, the core's updates no
            // longer reach this bar, so it stays at 0.
            UsedPower.transform.localScale = new Vector3(UsedPower.transform.localScale.x, 0, UsedPower.transform.localScale.z);
            Core._RemovePower(this);
            try
            {
                GetComponent<Animator>().SetInteger(UtilsConstants.Player, -1);
            }
            catch { }
        }

        public void PowerUsed(float usedRatio)
        {
            // The ratio becomes the bar's Y scale: 0.65 draws it at 65% height, and 1 at full
            // height.
            UsedPower.transform.localScale = new Vector3(UsedPower.transform.localScale.x, usedRatio, UsedPower.transform.localScale.z);
        }

        public void FlashPowerIcon(bool on)
        {
            GameObject icon = transform.Find("Icon").gameObject;
            // Hiding first stops a walk already running, so a repeated call starts afresh.
            icon.SetActive(false);
            icon.SetActive(on);
            if (on)
            {
                icon.GetComponent<Icon>().RandomWalk();
            }
        }

        public override void OnSpawn()
        {
            base.OnSpawn();
            UsedPower.transform.localScale = fullPower;
        }

        public override void _Die(int player)
        {
            GameController.Instance.MainCamera.GetComponent<ScreenShake>().BlockDies();
            base._Die(player);
        }
    }
}
