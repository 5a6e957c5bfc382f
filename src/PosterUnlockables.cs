/*
 * Adds a fixed number of placeable unlockable entries to the round's unlockables list and records
 * their IDs so build-mode code can tell poster placeables by ID. Each ID is the entry's index in
 * the list at the moment it is added. Initialize runs at most once successfully; GetId maps a
 * poster index to its ID, and IsPosterId tests membership. Before Initialize succeeds no ID counts
 * as a poster, so the patches that check IDs ignore every placeable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace moveposters;

internal static class PosterUnlockables
{
    /// <summary>
    /// Entry i holds the ID of poster i, in allocation order.
    /// </summary>
    private static readonly List<int> _posterIds = new();

    public static IReadOnlyList<int> PosterIds => _posterIds;

    public static bool Initialized { get; private set; }

    /// <summary>
    /// Example: with 30 existing entries and posterCount 4, the new IDs are 30, 31, 32 and 33.
    /// </summary>
    public static void Initialize(StartOfRound round, int posterCount)
    {
        if (Initialized)
            return;

        if (round.unlockablesList == null)
        {
            Plugin.LogError("Cannot initialize poster unlockables: UnlockablesList is null.");
            return;
        }

        var unlockables = round.unlockablesList.unlockables;

        _posterIds.Clear();

        // Kept only for the summary logs.
        int firstId = unlockables.Count;

        Plugin.LogInfo($"Allocating {posterCount} synthetic poster unlockables starting at ID {firstId}");

        for (int i = 0; i < posterCount; i++)
        {
            // Read before Add, so it equals the index the new entry will take.
            int unlockableId = unlockables.Count;
            
            var poster = new UnlockableItem
            {
                unlockableName = $"MovePosters Poster {i + 1}",
                unlockableType = 1,

                IsPlaceable = true,
                spawnPrefab = false,

                hasBeenUnlockedByPlayer = false,
                alreadyUnlocked = false,

                canBeStored = false,
                inStorage = false,
                hasBeenMoved = false,

                placedPosition = Vector3.zero,
                placedRotation = Vector3.zero,

                maxNumber = 1
            };

            unlockables.Add(poster);
            _posterIds.Add(unlockableId);

            Plugin.LogInfo($"Poster {i + 1}: synthetic unlockable ID={unlockableId}");
        }

        // Set only after the loop, so a null list leaves Initialized false and a later call can
        // try again.
        Initialized = true;

        Plugin.LogInfo($"Allocated poster unlockables: {firstId} through {unlockables.Count - 1}");
    }
    /// <summary>
    /// Returns -1 both before initialization and for an out-of-range index, so callers must check
    /// for a negative result.
    /// </summary>
    public static int GetId(int posterIndex)
    {
        if (!Initialized)
        {
            Plugin.LogError("Poster unlockables have not been initialized.");
            return -1;
        }

        if (posterIndex < 0 || posterIndex >= _posterIds.Count)
        {
            Plugin.LogError($"Invalid poster index: {posterIndex}");
            return -1;
        }

        return _posterIds[posterIndex];
    }

    /// <summary>
    /// Contains scans the list linearly, which is cheap because it holds only posterCount entries.
    /// </summary>
    public static bool IsPosterId(int id)
    {
        return _posterIds.Contains(id);
    }
}
