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
                e.Cancel = true;
                Application.Quit();
            };

            StartupScene.Load();
            UnityPlayerLoop.RunUntilQuit();
        }
    }
}
