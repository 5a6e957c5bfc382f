using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine.InputSystem;

namespace moveposters.Patches;

/// <summary>
/// Drives PosterSelector from the local player's Update: selection, moving and rotation.
/// </summary>
[HarmonyPatch(typeof(PlayerControllerB))]
internal static class PosterSelectorPatch
{
    private static InputAction? _moveAction;

    [HarmonyPostfix]
    [HarmonyPatch("Update")]
    private static void AfterPlayerUpdate(PlayerControllerB __instance)
    {
        // Only the local player aims at and moves posters.
        if (__instance != GameNetworkManager.Instance.localPlayerController)
            return;

        // Created once, the same way as the rotate action: M toggles moving the selected poster.
        if (_moveAction == null)
        {
            _moveAction = new InputAction(
                "MovePosterMove",
                InputActionType.Button,
                "<Keyboard>/m");

            _moveAction.performed += _ => PosterSelector.TryMoveSelectedPoster();
            _moveAction.Enable();
        }

        PosterSelector.SubscribeToRotate();
        PosterSelector.CheckSelection(__instance);
        PosterSelector.UpdateMovingPoster(__instance.gameplayCamera);
    }
}
