/*
 * The start: loads the plug-in the way the loader does, builds the game from recipes.txt beside
 * it, then reads one player action a line from standard input and prints the screen after each.
 */
using System;
using System.IO;
using QuickCookbook.Start;
using UnityEngine;

Host.LoadPlugins();
var host = new Host(Path.Combine(AppContext.BaseDirectory, "recipes.txt"));
EngineLoop.RunFrame();
Console.WriteLine("Type an action a line (help lists them).");
string line;
while ((line = Console.ReadLine()) != null)
{
    Console.WriteLine("> " + line);
    Console.WriteLine(host.Do(line));
}
