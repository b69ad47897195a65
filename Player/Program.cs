/*
 * Builds the scene from the arguments, then hands standard input and output to ConsoleScreen.Run.
 */
using System;
using UnityEngine;

namespace Player
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            SceneBuilder.Load(args);
            ConsoleScreen.Run(Console.In, Console.Out);
        }
    }
}
