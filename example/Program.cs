/*
 * Drives the plug-in from the console by booting ShipLayout as host, or as client when --client is
 * among the arguments, loading it and printing its posters and shells. It then reads one action
 * per line until standard input ends, echoes each action and hands it to the matching ShipLayout
 * call. State is printed again after every recognised action, so the output reads as a trace of
 * positions, rotations and collider sizes.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace example;

/// <summary>
/// Loads the plug-in and the ship (as host, or as a client with --client), then reads the player's
/// actions from standard input, one a line, and prints every poster and shell after each.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        ShipLayout.Boot(client: args.Contains("--client"));
        ShipLayout.Load();
        Print();

        string? line;
        while ((line = Console.ReadLine()) != null)
        {
            // The split limit of 2 keeps all text after the first word together, so "set A/B=C D"
            // gives "set" and "A/B=C D".
            string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                continue;
            Console.WriteLine($"> {line.Trim()}");
            string rest = words.Length > 1 ? words[1] : "";
            switch (words[0])
            {
                case "look":
                    // Reads six invariant-culture numbers, the first three for the first vector
                    // and the next three for the second, as in "look 0 1 0 0 0 1". Fewer values or
                    // a non-number throws out of Main.
                    float[] v = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                    ShipLayout.Look(new Vector3(v[0], v[1], v[2]), new Vector3(v[3], v[4], v[5]));
                    break;
                case "frame": ShipLayout.Frame(); break;
                case "build": ShipLayout.BuildMode.EnterBuildMode(); break;
                case "place": ShipLayout.BuildMode.ConfirmPlacement(); break;
                case "cancel": ShipLayout.BuildMode.CancelBuildMode(cancelBeforePlacement: true); break;
                case "press": ShipLayout.Press(rest); break;
                case "set":
                    // The text is cut at the first '/' and the first '=', so "General/Size=2"
                    // gives "General", "Size" and "2".
                    int slash = rest.IndexOf('/'), equals = rest.IndexOf('=');
                    ShipLayout.Set(rest[..slash], rest[(slash + 1)..equals], rest[(equals + 1)..]);
                    break;
                case "leave": ShipLayout.Leave(); break;
                case "load": ShipLayout.Load(); break;
                // continue skips the Print below, so an unknown action prints nothing but the
                // error.
                default: Console.WriteLine($"Unknown action: {words[0]}"); continue;
            }
            Print();
        }
    }

    private static void Print()
    {
        foreach (var poster in ShipLayout.LivePosters())
            Console.WriteLine($"  {poster.name}: position={poster.transform.position} rotation={poster.transform.eulerAngles}");
        foreach (var placeable in ShipLayout.Shells())
        {
            var shell = placeable.transform.parent!;
            // A null collider size prints as empty text when the collider is not a BoxCollider.
            Console.WriteLine($"  {shell.name}: position={shell.position} rotation={shell.eulerAngles} " +
                $"collider={(placeable.placeObjectCollider as BoxCollider)?.size}");
        }
    }
}
