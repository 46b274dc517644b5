/*
 * Drives a form for filing a bug report, with a title, an email, a description and a category
 * dropdown. The owner passes a callback to Initialize, and OnClickSubmit (from a button or
 * Ctrl+Enter) packs the fields into an ITBugReport and hands it to that callback. Enabling the
 * panel resets the category, refills the saved email, requests a visible and unlocked cursor, and
 * focuses the title field at the end of the frame; disabling withdraws those cursor requests. Each
 * frame, Update also closes the panel on Escape or when the manager reports input complete, and
 * moves focus on Tab itself.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BelroRen
{
    public class PanelBelroRen : PanelBase
    {
        [SerializeField]
        private InputField _inputFieldTitle = null;
        [SerializeField]
        private InputField _inputFieldEmail = null;
        [SerializeField]
        private InputField _inputFieldDescription = null;
        [SerializeField]
        private Dropdown _dropdownCategory = null;
        [SerializeField]
        private Text _textDescription = null;

        /// <summary>
        /// PlayerPrefs key under which the last non-empty reporter email is kept between sessions.
        /// </summary>
        private const string kPlayerPrefsKey = "BelroRenPanel_SavedReporterEmail";
        private Action<ITBugReport> _onClickSubmit = null;

        /// <summary>
        /// Reading gives an empty string when nothing has been saved; each write is flushed at once
        /// with PlayerPrefs.Save.
        /// </summary>
        public static string SavedReporterEmail
        {
            get { return PlayerPrefs.GetString(kPlayerPrefsKey, string.Empty); }
            set
            {
                PlayerPrefs.SetString(kPlayerPrefsKey, value);
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Until this is called, OnClickSubmit does nothing, because it only acts when a callback
        /// is set.
        /// </summary>
        public void Initialize(Action<ITBugReport> inOnClickSubmit)
        {
            _onClickSubmit = inOnClickSubmit;
        }

        private void Awake()
        {
            _dropdownCategory.onValueChanged.AddListener(OnCategoryChanged);
        }

        /// <summary>
        /// Only option 0 gets the detailed hint; any other index leaves the plain "Description"
        /// label.
        /// </summary>
        void OnCategoryChanged(int inSelection)
        {
            var description = "Description";

            switch (inSelection)
            {
                case 0:
                    description = "Description of problem and any details about how to trigger the issue";
                    break;
                default:
                    break;
            }

            _textDescription.text = description;
        }

        private void OnEnable()
        {
            _dropdownCategory.value = 0;
            // Setting the dropdown to the value it already holds raises no onValueChanged, so the
            // label is refreshed by calling the handler directly.
            OnCategoryChanged(0);

            _inputFieldEmail.text = SavedReporterEmail;

            UIManager.cursorVisibleLens.AddRequest(new LensHandle<bool>(this, true));
            UIManager.cursorLockLens.AddRequest(new LensHandle<CursorLockMode>(this, CursorLockMode.None));

            // Focus is moved at the end of the frame rather than during OnEnable itself.
            StartCoroutine(DeferFocusChanging_Coroutine());
        }

        private IEnumerator DeferFocusChanging_Coroutine()
        {
            yield return new WaitForEndOfFrame();

            ForceFocusToTitleField();
        }

        [ContextMenu("ForceFocusToTitleField")]
        private void ForceFocusToTitleField()
        {
            EventSystem.current.SetSelectedGameObject(_inputFieldTitle.gameObject);
            // The simulated click puts the field into editing mode instead of only highlighting
            // it.
            _inputFieldTitle.OnPointerClick(new PointerEventData(EventSystem.current));
            _inputFieldTitle.ActivateInputField();
            _inputFieldTitle.Select();
        }

        public void OnClickSubmit()
        {
            if (_onClickSubmit != null)
            {
                _onClickSubmit(new ITBugReport
                {
                    Title = _inputFieldTitle.text,
                    Email = _inputFieldEmail.text,
                    Description = _inputFieldDescription.text,
                    Category = _dropdownCategory.options[_dropdownCategory.value].text
                });

                // An empty email leaves the previously saved one in place.
                if (!string.IsNullOrEmpty(_inputFieldEmail.text))
                {
                    SavedReporterEmail = _inputFieldEmail.text;
                }

                // Clear input fields
                _inputFieldTitle.text = string.Empty;
                _inputFieldDescription.text = string.Empty;
                // The email is deliberately kept for the next report; if the dropdown was
                // elsewhere, resetting it to 0 raises onValueChanged and restores the hint text.
                _dropdownCategory.value = 0;
            }
        }

        private void Update()
        {
            if ((Input.GetKey(KeyCode.LeftControl) ||
                Input.GetKey(KeyCode.RightControl)) &&
                Input.GetKeyDown(KeyCode.Return))
            {
                OnClickSubmit();
            }

            // Checked every frame while the panel is enabled, so the panel closes as soon as the
            // manager's flag is set.
            if (Singleton<BelroRenManager>.instance.IsBugReportInputComplete ||
                Input.GetKeyDown(KeyCode.Escape))
            {
                Singleton<BelroRenManager>.instance.ToggleVisibility(false, true);
            }

            // Force focus on a usuable field if no fields are selected
            if (EventSystem.current.currentSelectedGameObject == null)
            {
                EventSystem.current.SetSelectedGameObject(_inputFieldTitle.gameObject);
            }

            // If tab is pressed, manually move to next selectable
            // since input fields will catch this for themselves
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                // Example: Tab on the description field selects whatever its navigation puts below
                // it, and Shift+Tab selects what lies above.
                var selectableCurrent = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>();
                if (selectableCurrent)
                {
                    var selectableNext = (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) ?
                        selectableCurrent.FindSelectableOnUp() :
                        selectableCurrent.FindSelectableOnDown();

                    // Wrap around top/bottom of list if we try to go past existing selectables
                    if (selectableNext == null)
                    {
                        // Example: Tab on the bottom field finds nothing below, so the walk climbs
                        // to the topmost selectable; Shift+Tab on the top field walks down to the
                        // bottom one.
                        selectableNext = selectableCurrent;

                        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                        {
                            while (selectableNext.FindSelectableOnDown() != null)
                            {
                                selectableNext = selectableNext.FindSelectableOnDown();
                            }
                        }
                        else
                        {
                            while (selectableNext.FindSelectableOnUp() != null)
                            {
                                selectableNext = selectableNext.FindSelectableOnUp();
                            }
                        }
                    }

                    // Select and focus on next selectable
                    var inputField = selectableNext.GetComponent<InputField>();
                    if (inputField != null)
                    {
                        // Input fields need the simulated click to start editing; other
                        // selectables are only selected.
                        inputField.OnPointerClick(new PointerEventData(EventSystem.current));
                    }

                    EventSystem.current.SetSelectedGameObject(selectableNext.gameObject);
                }
            }
        }

        private void OnDisable()
        {
            // Requests are removed by this panel as context, matching the handles added in
            // OnEnable.
            UIManager.cursorLockLens.RemoveRequestsWithContext(this);
            UIManager.cursorVisibleLens.RemoveRequestsWithContext(this);
        }
    }
}
