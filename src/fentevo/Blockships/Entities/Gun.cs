/*
 * A weapon block that fires pooled bullets. _FIRE only sets the animator's GunFiring flag when the
 * gun is idle or in "A Button Press", and fires directly if the animator lookup throws.
 * FiringNoise fires, clears the flag, and after a random delay of up to 0.05 seconds vibrates the
 * owner's controller and plays the shot at a random pitch. ActuallyFire spawns a bullet at the
 * bulletSpawn child, tags it with the owner and this gun, and launches it with part of the ship's
 * velocity plus a forward force.
 */
using System.Collections;
using fentevo.Blockships.Controllers;
using fentevo.Blockships.Utils;
using Rewired;
using UnityEngine;
using UtilsConstants = fentevo.Blockships.Utils.Constants;

namespace fentevo.Blockships.Entities
{
    public class Gun : Block
    {
        public AudioSource ShootingSound;
        public AudioClip PewPew;
        public bool DebugEnabled;
        public AnimationClip[] GunAnimations;
        public bool FriendlyFire = false;

        public float BulletSpeed = 100.0f;
        public float MomentumPercent = 0f;

        public override void Start()
        {
            base.Start();
            // Routes the gun's audio to the first mixer group matching "Guns". The mixer must have
            // one, since index 0 is read.
            AudioSource.outputAudioMixerGroup = GameController.Instance.MainMixer.FindMatchingGroups("Guns")[0];
        }

        public override void Update()
        {
            base.Update();
        }

        public override void OnSpawn()
        {
            base.OnSpawn();
            if (DebugEnabled)
            {
                Debug.Log("Spawned Gun");
            }
            // Every spawned gun needs a child named Tutorial, which is hidden here.
            transform.FindChild("Tutorial").gameObject.SetActive(false);
        }

        void FiringNoise()
        {
            ActuallyFire();
            // Each shot's sound and vibration come up to 0.05 seconds later, so guns firing
            // together don't sound in one instant.
            StartCoroutine(DelayedShootSound(Random.Range(0.0f, 0.05f)));
            GetComponent<Animator>().SetBool(UtilsConstants.GunFiring, false);
        }

        IEnumerator DelayedShootSound(float time)
        {
            yield return new WaitForSeconds(time);
            GameController.Instance.GetComponent<JoystickVibrationHelper>()
                .VibrateForABit(ReInput.players.GetPlayer(Core.PlayerId), JoystickVibrationHelper.Short);
            AudioSource.pitch = Random.Range(0.9f, 1f);
            AudioSource.PlayOneShot(PewPew);
        }

        public override bool IsActive()
        {
            return isActiveAndEnabled;
        }

        void _FIRE()
        {
            if (DebugEnabled)
            {
                Debug.Log("Gun Firing");
            }

            try
            {
                // Firing starts only from these two states, so a press during the firing animation
                // is ignored.
                if (GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(UtilsConstants.GunIdle) ||
                    GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("A Button Press"))
                {
                    GetComponent<Animator>().SetBool(UtilsConstants.GunFiring, true);
                }
            }
            catch
            {
                // If reading the animator throws, for example when no Animator is present, the gun
                // fires straight away.
                ActuallyFire();
            }
        }

        private void ActuallyFire()
        {
            // A gun with no core creates no bullet.
            if (Core == null)
            {
                return;
            }
            if (DebugEnabled)
            {
                Debug.Log("Gun Actually Firing");
            }
            Vector3 barrelPos = transform.Find("bulletSpawn").position;
            GameObject bulletObject =
                ObjectPoolManager.Instance.SpawnObject(
                    GameController.Instance.PooledBullet.name,
                    barrelPos,
                    transform.rotation
                );

            var bullet = bulletObject.GetComponent<Bullet>();
            if (bullet == null)
            {
                throw new System.Exception("GetComponent Expected Bullet but none found");
            }

            // Passing this gun lets the bullet ignore its own barrel, and CorePlayer decides which
            // blocks it spares.
            bullet.Initialize(CorePlayer, gameObject, FriendlyFire);

            // The bullet starts with MomentumPercent of the ship's velocity. The default 0 gives
            // none, and 0.5 with ship velocity (4,0) gives (2,0).
            bulletObject.GetComponent<Rigidbody2D>().velocity = Core.GetComponent<Rigidbody2D>().velocity * MomentumPercent;
            // The force points along the bullet's local x axis, and the bullet takes the gun's
            // rotation when spawned.
            bulletObject.GetComponent<Rigidbody2D>().AddRelativeForce(new Vector2(BulletSpeed, 0));
        }

        public override void _Attach()
        {
            base._Attach();
            try
            {
                GetComponent<Animator>().SetInteger(UtilsConstants.Player, CorePlayer);
            }
            catch { }
        }

        public override void _Detatch()
        {
            base._Detatch();
            try
            {
                GetComponent<Animator>().SetInteger(UtilsConstants.Player, -1);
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
