/*
 * Owns a runtime copy of an input action asset, loads saved binding overrides into it, and runs
 * interactive rebinding for the actions listed in a MenuInputConfig. StartRebind runs one rebind
 * at a time. When a rebind completes, the new path is checked against every other configured
 * binding. A clash restores the previous override and is reported as a cancel; otherwise the
 * overrides are saved as JSON and listeners are notified. HandlesEscape reports when Escape
 * belongs to a rebind that is running or that ended this frame.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace _Project.Scripts.Menu
{
    /// <summary>
    /// The early execution order lets this Awake create editableControls before default-order
    /// scripts run theirs.
    /// </summary>
    [DefaultExecutionOrder(-100)]
    public class InputRebindManager : MonoBehaviour
    {
        private const string SaveKey = "Input.RoverBindings";
        [SerializeField] private MenuInputConfig config;
        [SerializeField] private InputActionAsset controls;
        /// <summary>
        /// Overrides and rebinds go to this instantiated copy, never to the serialized controls
        /// asset. The copy is destroyed in OnDestroy.
        /// </summary>
        private InputActionAsset editableControls;
        private InputActionRebindingExtensions.RebindingOperation currentRebind;
        public event Action BindingsChanged;
        public event Action<string> RebindStarted;
        public event Action<string, string> RebindCompleted;
        public event Action<string> RebindCancelled;
        public MenuInputConfig Definitions => config;
        /// <summary>
        /// This also stays true on the frame a rebind ended, because the Escape press that
        /// cancelled it still reads as pressed this frame in other scripts.
        /// </summary>
        public bool HandlesEscape => currentRebind != null || lastRebindFrame == Time.frameCount;

        private void Awake()
        {
            editableControls = Instantiate(controls);
            LoadBindings(editableControls);
        }

        private void OnDestroy()
        {
            currentRebind?.Dispose();
            Destroy(editableControls);
        }

        public static void LoadBindings(InputActionAsset asset)
        {
            if (asset == null)
                return;

            // Clearing first means that when nothing is saved, the asset falls back to its default
            // bindings instead of keeping old overrides.
            asset.RemoveAllBindingOverrides();

            if (PlayerPrefs.HasKey(SaveKey))
                asset.LoadBindingOverridesFromJson(PlayerPrefs.GetString(SaveKey));
        }

        public string GetBinding(MenuInputConfig.ActionDefinition definition)
        {
            var action = editableControls.FindAction(definition.action, true);
            return action.GetBindingDisplayString(definition.bindingIndex);
        }

        public void StartRebind(MenuInputConfig.ActionDefinition definition)
        {
            if (currentRebind != null) return;
            var action = editableControls.FindAction(
                definition.action,
                true);
            int index = definition.bindingIndex;
            // Kept so that a clashing choice can be rolled back. Null means the binding had no
            // override.
            string previousOverride = action.bindings[index].overridePath;

            currentRebind = action.PerformInteractiveRebinding(index)
                .WithExpectedControlType<UnityEngine.InputSystem.Controls.ButtonControl>()
                .WithControlsHavingToMatchPath("<Keyboard>/*")
                .WithControlsHavingToMatchPath("<Mouse>/*")
                .WithControlsExcluding("<Mouse>/scroll")
                .WithControlsExcluding("<Keyboard>/i")
                .WithCancelingThrough("<Keyboard>/escape")
                .OnCancel(operation =>
                {
                    FinishRebind(operation);
                    RebindCancelled?.Invoke(definition.action);
                })
                .OnComplete(operation =>
                {
                    FinishRebind(operation);
                    // effectivePath already includes the new override. The comparison ignores case
                    // and checks every other configured binding, including those on other actions.
                    string path = action.bindings[index].effectivePath;
                    foreach (var other in config.actions)
                    {
                        if (other == definition) continue;
                        var existing = editableControls
                            .FindAction(other.action, true)
                            .bindings[other.bindingIndex];
                        if (string.Equals(
                            path,
                            existing.effectivePath,
                            StringComparison.OrdinalIgnoreCase))
                        {
                            // A duplicate key restores the earlier binding, raises RebindCancelled
                            // and saves nothing.
                            if (previousOverride == null)
                                action.RemoveBindingOverride(index);
                            else
                                action.ApplyBindingOverride(index, previousOverride);

                            RebindCancelled?.Invoke(definition.action);
                            return;
                        }
                    }

                    // Serializes every override on the copy, so the saved JSON also keeps earlier
                    // rebinds.
                    PlayerPrefs.SetString(SaveKey, editableControls.SaveBindingOverridesAsJson());
                    PlayerPrefs.Save();
                    BindingsChanged?.Invoke();
                    RebindCompleted?.Invoke(definition.action, action.GetBindingDisplayString(index));
                });

            RebindStarted?.Invoke(definition.action);
            currentRebind.Start();
        }

        public void CancelRebind() => currentRebind?.Cancel();
        /// <summary>
        /// Frame on which the last rebind finished, read by HandlesEscape. It is −1 before any
        /// rebind.
        /// </summary>
        private int lastRebindFrame = -1;

        private void FinishRebind(InputActionRebindingExtensions.RebindingOperation operation)
        {
            // Runs before any event is raised, so listeners already see currentRebind cleared.
            operation.Dispose();
            currentRebind = null;
            lastRebindFrame = Time.frameCount;
        }

        public void ResetBindings()
        {
            // A pending rebind is cancelled first so that it cannot apply an override after the
            // reset.
            CancelRebind();
            editableControls.RemoveAllBindingOverrides();
            PlayerPrefs.DeleteKey(SaveKey);
            PlayerPrefs.Save();
            BindingsChanged?.Invoke();
        }
    }
}
