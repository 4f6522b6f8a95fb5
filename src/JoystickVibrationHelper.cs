/*
 * Runs timed vibration patterns on a Rewired player's joysticks. Each public method starts a
 * coroutine only when VibrationMagnitude is above zero; the coroutine raises a per-player count,
 * sets motor speeds each frame or once, then lowers the count and asks to stop. Motors are stopped
 * only when no pattern for that player is still counted, so overlapping calls do not cut each
 * other short. Start must run first, since it sizes the count array.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Rewired;

public class JoystickVibrationHelper : MonoBehaviour {
    int[] vibrations;
    public float VibrationMagnitude;
    public bool DebugEnabled;
    public float DefaultIntensity = 1f;
    /// <summary>
    /// Preset durations in seconds, passed as the time argument.
    /// </summary>
    public static float Short = 0.1f;
    public static float Medium = 0.5f;
    public static float Long = 1f;
    // Use this for initialization
    void Start () {
        vibrations = new int[ReInput.players.allPlayerCount];
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void RampedVibration(Player player, float time)
    {
        if (VibrationMagnitude > 0)
            StartCoroutine(rampedVibration(player, time));

    }

    IEnumerator rampedVibration(Player player, float time)
    {

        if (VibrationMagnitude > 0)
        {
            if (DebugEnabled)
            {
                Debug.Log("Starting Vibration");
            }
            // Indexed by Rewired player id, so ids must be below the player count read in Start.
            vibrations[player.id] ++;
            float elapsedTime = 0;
            while (elapsedTime < time)
            {
                elapsedTime += Time.deltaTime;
                // Mathf.Lerp clamps, so intensity climbs from 0 to DefaultIntensity and the left
                // motor gets 1 minus it. With time 1, elapsed 0.25, DefaultIntensity 1 and
                // VibrationMagnitude 0.8, left is 0.6 and right 0.2.
                float intensity = Mathf.Lerp(0f, DefaultIntensity, elapsedTime / time);
                VibrateJoystick(player, (1 - intensity), intensity);
                yield return new WaitForEndOfFrame();
            }
            
            if (DebugEnabled)
            {
                Debug.Log("Ending Vibration");
            }
            vibrations[player.id] --;
            StopVibration(player);
        }

        


    }

    public void RandomVibration(Player player, float time)
    {
        if (VibrationMagnitude > 0)
            StartCoroutine(randomVibration(player, time));

    }

    IEnumerator randomVibration(Player player, float time)
    {

        if (VibrationMagnitude > 0)
        {
            if (DebugEnabled)
            {
                Debug.Log("Starting Vibration");
            }
            vibrations[player.id]++;
            float elapsedTime = 0;
            while (elapsedTime < time)
            {
                elapsedTime += Time.deltaTime;
                // Both motors get the same random level each frame, giving a rattle.
                float intensity = Random.Range(0f, 1f);
                VibrateJoystick(player, intensity, intensity);
                yield return new WaitForEndOfFrame();
            }
            if (DebugEnabled)
            {
                Debug.Log("Ending Vibration");
            }
            vibrations[player.id]--;
            StopVibration(player);
        }
    }

    public void VibrateForABit(Player player, float time)
    {
        if(VibrationMagnitude > 0)
            StartCoroutine(vibrateForABit(player, time));
    }

    IEnumerator vibrateForABit(Player player, float time)
    {
        if (VibrationMagnitude >= 0)
        {
            vibrations[player.id]++;

            VibrateJoystick(player);
            yield return new WaitForSeconds(time);
            vibrations[player.id]--;
            StopVibration(player);
        }
    }

    void VibrateJoystick(Player player)
    {
        VibrateJoystick(player, DefaultIntensity, DefaultIntensity);
    }

    void VibrateJoystick(Player player, float leftIntensity, float rightIntensity)
    {
        if (DebugEnabled)
        {
            Debug.Log("Vibrating");
        }
        foreach (Joystick joystick in player.controllers.Joysticks)
        {
            if (!joystick.supportsVibration) continue;
            // Every speed is scaled by VibrationMagnitude; joysticks without vibration support are
            // skipped.
            joystick.SetVibration(leftIntensity * VibrationMagnitude, rightIntensity * VibrationMagnitude);
        }
    }

    void StopVibration(Player player)
    {
        // Another pattern still counted for this player keeps the motors running.
        if (vibrations[player.id] <= 0)
        {
            if (DebugEnabled)
            {
                Debug.Log("Stop Vibrating");

            }
            foreach (Joystick joystick in player.controllers.Joysticks)
            {
                if (!joystick.supportsVibration) continue;
                joystick.StopVibration();
            }
        }
    }

}
