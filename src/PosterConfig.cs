/*
 * Exposes BepInEx config entries for four painting shells, indexed 0 to 3: a pixel width and
 * height and an X and Z starting tilt for each, plus four logging toggles. Initialize binds every
 * entry, seeds them with built-in defaults and subscribes to each shell entry's SettingChanged
 * event. A runtime edit reaches OnDimensionChanged or OnTiltChanged, which log the new values and
 * pass the index to PosterFeature. The getters and conversion helpers read the live entry values,
 * so Initialize must run before any of them.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace moveposters
{
    /// <summary>
    /// Runtime configuration for the four vanilla painting shells.
    ///
    /// Dimensions are configured in source-image pixels:
    ///   1000 px = 1 Unity unit
    ///
    /// Shell center tilt is also configured per painting. The generic/default
    /// tilt is zero, but the original vanilla values are seeded as defaults so
    /// Edit Poster can later manipulate tilt relative to the painting's
    /// original/default orientation.
    ///
    /// Runtime changes in ConfigurationManager apply to loaded shells.
    /// </summary>
    internal static class PosterConfig
    {
        /// <summary>
        /// Conversion factor between image pixels and world units, e.g. a 749 px height becomes
        /// 0.749 units.
        /// </summary>
        private const float PixelsPerUnityUnit = 1000f;

        /// <summary>
        /// Slot i holds the default for the painting labelled i + 1; each default array needs four
        /// entries to match the binding loop.
        /// </summary>
        private static readonly int[] DefaultWidths = { 639, 730, 749, 729 };
        private static readonly int[] DefaultHeights = { 488, 490, 1054, 999 };

        /// <summary>
        /// Only X and Z tilt are configurable; GetOriginalTilt always returns zero for Y.
        /// </summary>
        private static readonly float[] DefaultTiltX = { 0f, 0f, 0f, 0f };
        private static readonly float[] DefaultTiltZ = { 0f, 0f, -3.67f, 2.68f };

        /// <summary>
        /// Set once binding is finished; it blocks a second Initialize from rebinding, and the
        /// change handlers check it.
        /// </summary>
        private static bool _initialized;

        private static ConfigEntry<int>[] _widthPixels;
        private static ConfigEntry<int>[] _heightPixels;

        private static ConfigEntry<float>[] _tiltX;
        private static ConfigEntry<float>[] _tiltZ;

        internal static ConfigEntry<bool> LogErrors { get; private set; }
        internal static ConfigEntry<bool> LogWarnings { get; private set; }
        internal static ConfigEntry<bool> LogInfo { get; private set; }
        internal static ConfigEntry<bool> LogDebugs { get; private set; }

        /// <summary>
        /// Initializes config bindings exactly once.
        /// </summary>
        public static void Initialize(ConfigFile config)
        {
            // A repeat call returns here, so no second set of SettingChanged handlers is attached.
            if (_initialized)
            {
                return;
            }

            // The entry arrays exist only after this point, so the getters below would throw on a
            // null array if read before Initialize.
            _widthPixels = new ConfigEntry<int>[4];
            _heightPixels = new ConfigEntry<int>[4];
            _tiltX = new ConfigEntry<float>[4];
            _tiltZ = new ConfigEntry<float>[4];

            // Universal debug toggles
            LogErrors = config.Bind(
                "Logging",
                "LogErrors",
                true,
                "Enable error logging.");

            LogWarnings = config.Bind(
                "Logging",
                "LogWarnings",
                true,
                "Enable warning logging.");

            LogDebugs = config.Bind(
                "Logging",
                "LogDebugs",
                false,
                "Enable debug logging.");

            LogInfo = config.Bind(
                "Logging",
                "LogInfo",
                false,
                "Enable informational logging.");

            for (int i = 0; i < 4; i++)
            {
                int paintingNumber = i + 1;
                // A for loop reuses one variable across iterations, so lambdas capturing i would
                // all see 4 once the loop ends; this per-iteration copy gives each handler its own
                // index.
                int capturedIndex = i;

                // Keys take the form "Poster1 Width" and so on under one section; the default is
                // used only when the config file has no value yet.
                _widthPixels[i] = config.Bind(
                    "Poster Shell Dimensions",
                    $"Poster{paintingNumber} Width",
                    DefaultWidths[i],
                    $"Poster {paintingNumber} vanilla shell width in pixels.");

                _heightPixels[i] = config.Bind(
                    "Poster Shell Dimensions",
                    $"Poster{paintingNumber} Height",
                    DefaultHeights[i],
                    $"Poster {paintingNumber} vanilla shell height in pixels.");

                _tiltX[i] = config.Bind(
                    "Poster Original Tilt",
                    $"Poster{paintingNumber} Tilt X",
                    DefaultTiltX[i],
                    $"Poster {paintingNumber} original/default X tilt in degrees. " +
                    "This is the starting tilt and does not control manual rotation.");

                _tiltZ[i] = config.Bind(
                    "Poster Original Tilt",
                    $"Poster{paintingNumber} Tilt Z",
                    DefaultTiltZ[i],
                    $"Poster {paintingNumber} original/default Z tilt in degrees. " +
                    "This is the starting tilt and does not control manual rotation.");

                // Width and height share one handler because both feed the same size calculation;
                // X and Z tilt likewise share OnTiltChanged.
                _widthPixels[i].SettingChanged += (_, _) =>
                    OnDimensionChanged(capturedIndex);

                _heightPixels[i].SettingChanged += (_, _) =>
                    OnDimensionChanged(capturedIndex);

                _tiltX[i].SettingChanged += (_, _) =>
                    OnTiltChanged(capturedIndex);

                _tiltZ[i].SettingChanged += (_, _) =>
                    OnTiltChanged(capturedIndex);
            }

            // Set only after every entry is bound and subscribed.
            _initialized = true;
            Plugin.LogInfo("Poster shell configuration initialized.");

            for (int i = 0; i < 4; i++)
            {
                // The startup log prints pixels and units, e.g. defaults 639x488 px show as
                // 0.639x0.488 Unity units.
                Plugin.LogInfo(
                    $"Poster {i + 1} shell config: " +
                    $"{GetWidthPixels(i)}x{GetHeightPixels(i)} px -> " +
                    $"{PixelsToUnity(GetWidthPixels(i)):0.###}x" +
                    $"{PixelsToUnity(GetHeightPixels(i)):0.###} Unity units");

                Plugin.LogInfo(
                    $"Poster {i + 1} original tilt: " +
                    $"X={GetTiltX(i):0.##}°, " +
                    $"Z={GetTiltZ(i):0.##}°");
            }
        }

        /// <summary>
        /// Runs for a change to either dimension of one painting, logs the resulting size and
        /// forwards the index so PosterFeature can update that shell.
        /// </summary>
        private static void OnDimensionChanged(int index)
        {
            if (!_initialized)
            {
                return;
            }

            Plugin.LogInfo(
                $"Poster {index + 1} config changed: " +
                $"{GetWidthPixels(index)}x{GetHeightPixels(index)} px -> " +
                $"{PixelsToUnity(GetWidthPixels(index)):0.###}x" +
                $"{PixelsToUnity(GetHeightPixels(index)):0.###} Unity units");

            PosterFeature.ApplyConfigToShell(index);
        }

        /// <summary>
        /// Counterpart for tilt edits; forwards the index to PosterFeature.ApplyTiltToShell.
        /// </summary>
        private static void OnTiltChanged(int index)
        {
            if (!_initialized)
            {
                return;
            }

            Plugin.LogInfo(
                $"Poster {index + 1} tilt changed: " +
                $"X={GetTiltX(index):0.###}, " +
                $"Z={GetTiltZ(index):0.###}");

            PosterFeature.ApplyTiltToShell(index);
        }

        public static int GetWidthPixels(int index)
        {
            // An index outside 0 to 3 yields 0 rather than an exception; the other getters use the
            // same check with their own fallback value.
            if (index < 0 || index >= 4)
            {
                return 0;
            }

            return _widthPixels[index].Value;
        }

        public static int GetHeightPixels(int index)
        {
            if (index < 0 || index >= 4)
            {
                return 0;
            }

            return _heightPixels[index].Value;
        }

        public static float GetTiltX(int index)
        {
            if (index < 0 || index >= 4)
            {
                return 0f;
            }

            return _tiltX[index].Value;
        }

        public static float GetTiltZ(int index)
        {
            if (index < 0 || index >= 4)
            {
                return 0f;
            }

            return _tiltZ[index].Value;
        }

        public static Vector3 GetOriginalTilt(int index)
        {
            if (index < 0 || index >= 4)
            {
                return Vector3.zero;
            }

            // Builds Euler-style degrees with Y fixed at zero, e.g. painting 3 defaults to (0, 0,
            // -3.67).
            return new Vector3(
                GetTiltX(index),
                0f,
                GetTiltZ(index));
        }

        public static float PixelsToUnity(int pixels)
        {
            // Dividing by the float constant keeps the fraction: 488 gives 0.488, not 0.
            return pixels / PixelsPerUnityUnit;
        }

        public static Vector3 GetShellSize(int index, Vector3 fallback)
        {
            // The caller's fallback is used only for a bad index; a valid index always takes its
            // size from config.
            if (index < 0 || index >= 4)
            {
                return fallback;
            }

            // Depth is a fixed 0.01 regardless of config.
            return new Vector3(
                PixelsToUnity(GetWidthPixels(index)),
                PixelsToUnity(GetHeightPixels(index)),
                0.01f);
        }

        /// <summary>
        /// Calculates the scale needed to make the mesh bounds match configured
        /// shell dimensions without changing the shell-level dimensions.
        /// </summary>
        public static Vector3 GetShellVisualScale(
            int index,
            Vector3 meshBoundsSize)
        {
            if (index < 0 || index >= 4)
            {
                // Identity scale for a bad index leaves the mesh unchanged.
                return Vector3.one;
            }

            float targetWidth = PixelsToUnity(GetWidthPixels(index));
            float targetHeight = PixelsToUnity(GetHeightPixels(index));

            // Axes at or below 0.0001 keep scale 1 to avoid dividing by zero or near zero; e.g. a
            // 2.0-wide mesh with a 639 px target gives 0.639 / 2.0 = 0.3195.
            float xScale = meshBoundsSize.x > 0.0001f
                ? targetWidth / meshBoundsSize.x
                : 1f;

            float yScale = meshBoundsSize.y > 0.0001f
                ? targetHeight / meshBoundsSize.y
                : 1f;

            // Z scale stays 1, so mesh depth is not resized to the 0.01 shell depth.
            return new Vector3(
                xScale,
                yScale,
                1f);
        }
    }
}
