/*
 * Lets Ctrl+C quit through Unity, builds the device desk and the start-up scene, then hands
 * control to UnityPlayerLoop.RunUntilQuit.
 */
using System;
using UnityEngine;

namespace Player
{
    internal static class Program
    {
        private static void Main()
        {
            Console.CancelKeyPress += (sender, e) =>
            {
                // Cancelling the event stops the default process kill, so the quit runs through
                // Unity instead.
                e.Cancel = true;
                Application.Quit();
            };

            new GameObject("SimulatedDesk").AddComponent<SimulatedDesk>();
            StartupScene.Load();
            UnityPlayerLoop.RunUntilQuit();
        }
    }
}
