/*
 * An engine block that boosts its core. On attach it sends its Thrust and Speedup to the root
 * object's _AddThrust and, one frame later, lowers the core's drag. On detach it raises the drag
 * straight away and sends _RemoveThrust. While attached, its animator shows activity whenever the
 * core moves faster than 1.
 */
using System.Collections;
using fentevo.Blockships.Controllers;
using fentevo.Blockships.Utils;
using UnityEngine;
using UtilsConstants = fentevo.Blockships.Utils.Constants;

namespace fentevo.Blockships.Entities
{
    public class Engine : Block
    {
        public float Thrust = 1.0f;
        public float Speedup = 1.0f;

        private AudioSource tempAudio;

        public override void Start()
        {
            base.Start();
        }

        public override void Update()
        {
            base.Update();

            try
            {
                // Active only while PlayerId is non-negative and the core's speed is above 1. Any
                // exception, such as a missing Animator, is swallowed.
                if (Core.PlayerId >= 0 && Core.GetComponent<Rigidbody2D>().velocity.magnitude > 1)
                    GetComponent<Animator>().SetBool(UtilsConstants.Active, true);
                else
                    GetComponent<Animator>().SetBool(UtilsConstants.Active, false);
            }
            catch { }
        }

        public override void _Attach()
        {
            base._Attach();
            Core.Moving = Moving;
            // SendMessage reaches only components on the root object, where the Core's _AddThrust
            // takes the pair as thrust and max speed.
            transform.root.gameObject.SendMessage("_AddThrust", new[] { Thrust, Speedup });
            try
            {
                GetComponent<Animator>().SetInteger(UtilsConstants.Player, CorePlayer);
            }
            catch { }

            StartCoroutine(AttachFrame());
        }

        public IEnumerator AttachFrame()
        {
            // Waits one frame, then lowers the core's drag by 1.1 times LinearDrag: a LinearDrag
            // of 0.5 takes 0.55 off.
            yield return null;

            var r = Core.GetComponent<Rigidbody2D>();
            r.drag -= LinearDrag * 1.1f;
        }

        public IEnumerator DetachFrame()
        {
            Rigidbody2D r = Core.GetComponent<Rigidbody2D>();
            r.drag += LinearDrag * 1.1f;
            return null;
        }

        public override void _Detatch()
        {
            // DetachFrame contains no yield, so this call adds the drag back at once, before
            // base._Detatch runs.
            DetachFrame();
            base._Detatch();

            transform.root.gameObject.SendMessage("_RemoveThrust", new[] { Thrust, Speedup });
            try
            {
                GetComponent<Animator>().SetInteger(UtilsConstants.Player, -1);
                GetComponent<Animator>().SetBool(UtilsConstants.Active, false);
            }
            catch { }
        }

        public override void _Die(int player)
        {
            GameController.Instance.MainCamera.GetComponent<ScreenShake>().BlockDies();
            base._Die(player);
        }
    }
}
