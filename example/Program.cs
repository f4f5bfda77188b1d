using System;

namespace Example
{
    /// <summary>
    /// The start: will create the first scene's objects (SceneLoader and the managers it waits for),
    /// start the server stand-ins and step the player loop until the game reaches its first playable state.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.WriteLine("The game does not build yet: see README.md for what is left out.");
            return 0;
        }
    }
}
