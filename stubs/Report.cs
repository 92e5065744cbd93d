// Stand-ins: what reaches the outside world is one line on standard output, "<stand-in>: <what> <arguments>".
using System;
using System.Runtime.CompilerServices;

internal static class Report
{
    internal static void Line(string standIn, params object[] what) => Console.WriteLine(standIn + ": " + string.Join(" ", what));

    // A call that the C# side makes into the game engine.
    internal static void Engine(string arguments = "", [CallerMemberName] string member = "") => Line("engine", (member + " " + arguments).TrimEnd());
}
