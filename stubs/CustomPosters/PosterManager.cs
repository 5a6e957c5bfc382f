// Stand-in for the CustomPosters mod: it puts each of the ship's posters at its pose.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace CustomPosters
{
    public static class PosterManager
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ApplyPosterTransform(GameObject poster, Vector3 position, Vector3 rotation, Vector3 scale)
        {
            poster.transform.localPosition = position;
            poster.transform.localRotation = Quaternion.Euler(rotation);
            poster.transform.localScale = scale;
        }
    }
}
