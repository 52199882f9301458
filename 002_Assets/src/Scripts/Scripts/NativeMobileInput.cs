/*
 * Lifts the content of a screen-space canvas so that a focused input field stays above the
 * on-screen keyboard, and adds long-press copy and paste buttons for input fields. Initialization
 * can run on Start, after a delay, or through an explicit Initialize call. It picks a canvas and
 * moves that canvas's existing children under a created full-size "MovableUIParent", recording its
 * rest position. It also tells TMP fields to hide the native input box, loads a keyboard sprite,
 * makes fields inside scroll views pass drags on to their ScrollRect, and creates the two buttons.
 * Once initialization has finished, Update polls each frame for a long press on an input field and
 * for changes in keyboard visibility, and it shifts or restores the parent on those changes. Each
 * button records its target field in a nested handler component, and the click handlers read that
 * field back.
 */
using UnityEngine;
using System.Collections;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace BelviTec
{
    /// <summary>
    /// Most of the runtime state below is set up only by Initialize, and Update does nothing until
    /// isInitialized is true.
    /// </summary>
    public class NativeMobileInput : MonoBehaviour
    {
        public enum AdjustmentMode
        {
            MoveCanvas  // Move the entire canvas when keyboard appears
        }

        /// <summary>
        /// Read once in Initialize. AutoDetect takes the first screen-space canvas that
        /// FindObjectsOfType returns, and ManualSelect needs targetCanvasManual to be assigned.
        /// </summary>
        public enum CanvasSelectionMode
        {
            AutoDetect,  // Automatically find a screen space canvas
            ManualSelect // Use the manually assigned canvas
        }

        /// <summary>
        /// Read only in Start. With Manual, Update keeps returning early until some caller runs
        /// Initialize.
        /// </summary>
        public enum InitializationMode
        {
            Immediate,   // Initialize on Start
            Delayed,     // Initialize after a delay
            Manual       // Initialize manually via script
        }

        [Header("Canvas Settings")]
        [Tooltip("How to select the canvas to adjust")]
        [SerializeField] private CanvasSelectionMode canvasSelectionMode = CanvasSelectionMode.AutoDetect;
        [Tooltip("The canvas to adjust (only used when ManualSelect is chosen)")]
        [SerializeField] private Canvas targetCanvasManual;

        [Header("Initialization Settings")]
        [Tooltip("When to initialize the plugin")]
        [SerializeField] private InitializationMode initializationMode = InitializationMode.Immediate;
        [Tooltip("Delay in seconds before initialization (only used when Delayed is chosen)")]
        [SerializeField] private float initializationDelay = 1f;
        [Tooltip("Extra space between the keyboard and input field")]
        [SerializeField] private float extraOffset = 10f;
        [Tooltip("Enable keyboard handling for Android devices")]
        [SerializeField] private bool enableForAndroid = true;
        [Tooltip("Enable keyboard handling for iOS devices")]
        [SerializeField] private bool enableForIOS = true;
        [Tooltip("Enable smooth transitions for position changes")]
        [SerializeField] private bool enableSmoothAnimation = true;
        [Tooltip("Duration of smooth animations in seconds")]
        [SerializeField] private float animationDuration = 0.3f;
        [Tooltip("Maximum canvas movement in portrait mode (0-1)")]
        [SerializeField] private float portraitMaxMovement = 0.7f;
        [Tooltip("Maximum canvas movement in landscape mode (0-1)")]
        [SerializeField] private float landscapeMaxMovement = 0.9f;
        [Tooltip("Enable keyboard overlay simulation in the Unity Editor")]
        [SerializeField] private bool enableEditorSimulation = true;

        [Header("Copy/Paste Button Settings")]
        [Tooltip("Prefab for the paste button that appears on long press")]
        [SerializeField] private GameObject pasteButtonPrefab;
        [Tooltip("Prefab for the copy button that appears on long press when text is selected")]
        [SerializeField] private GameObject copyButtonPrefab;
        [Tooltip("Duration in seconds to hold for paste button to appear")]
        [SerializeField] private float longPressDuration = 0.5f;
        [Tooltip("Offset in pixels above the touch point where the paste button appears")]
        [SerializeField] private float pasteButtonOffset = 50f;
        [Tooltip("Width of the paste button in pixels")]
        [SerializeField] private float pasteButtonWidth = 120f;
        [Tooltip("Height of the paste button in pixels")]
        [SerializeField] private float pasteButtonHeight = 40f;
        [Tooltip("Space between copy and paste buttons in pixels")]
        [SerializeField] private float buttonSpacing = 10f;

        /// <summary>
        /// RectTransform of the chosen canvas. The copy and paste buttons are parented directly
        /// under it, so they do not move when movableUIParent shifts.
        /// </summary>
        private RectTransform targetCanvas;
        /// <summary>
        /// Created child of the canvas that holds the canvas's earlier children. This is the only
        /// transform that AdjustCanvasPosition and ResetCanvasPosition move.
        /// </summary>
        private RectTransform movableUIParent;
        /// <summary>
        /// Local position of movableUIParent captured right after it is created.
        /// ResetCanvasPosition returns to it, and each lift is measured from it.
        /// </summary>
        private Vector3 originalPosition;
        /// <summary>
        /// Last observed keyboard state, so that AdjustUI and ResetUI run only when the state
        /// changes rather than on every frame.
        /// </summary>
        private bool keyboardVisible = false;
        /// <summary>
        /// The running SmoothMove. It is stopped before a new one starts so that two animations
        /// never write the position in the same frame.
        /// </summary>
        private Coroutine moveCoroutine;
        private GameObject keyboardOverlay;
        private Image keyboardImage;
        /// <summary>
        /// Static, so every instance shares one sprite and Resources.Load runs until a sprite has
        /// been found.
        /// </summary>
        private static Sprite keyboardSprite;
        private GameObject pasteButton;
        private GameObject copyButton;
        private float longPressTimer = 0f;
        private bool isLongPressing = false;
        private Vector2 longPressPosition;
        /// <summary>
        /// Field under the touch that started the current long press. ShowPasteButton hands it to
        /// the buttons.
        /// </summary>
        private RectTransform currentLongPressInputField;
        /// <summary>
        /// Makes Initialize run only once, and gates Update.
        /// </summary>
        private bool isInitialized = false;

        private void Start()
        {
            switch (initializationMode)
            {
                case InitializationMode.Immediate:
                    Initialize();
                    break;
                case InitializationMode.Delayed:
                    StartCoroutine(DelayedInitialization());
                    break;
                case InitializationMode.Manual:
                    // Do nothing, will be initialized via Initialize() method
                    break;
            }
        }

        /// <summary>
        /// Waits initializationDelay seconds, then runs the same Initialize used by the other
        /// modes.
        /// </summary>
        private IEnumerator DelayedInitialization()
        {
            yield return new WaitForSeconds(initializationDelay);
            Initialize();
        }

        /// <summary>
        /// Only a successful pass sets isInitialized. If a manual canvas is missing or no canvas is
        /// found, the method logs and returns before changing anything, so a later call can try
        /// again.
        /// </summary>
        public void Initialize()
        {
            if (isInitialized)
            {
                return;
            }

            // Get target canvas based on selection mode
            if (canvasSelectionMode == CanvasSelectionMode.AutoDetect)
            {
                FindAndSetCanvas();
            }
            else
            {
                if (targetCanvasManual == null)
                {
                    Debug.LogError("Manual canvas selection is enabled but no canvas is assigned!");
                    return;
                }
                targetCanvas = targetCanvasManual.GetComponent<RectTransform>();
            }

            if (targetCanvas != null)
            {
                // The parent must exist before originalPosition is read. Otherwise the rest
                // position would fall back to Vector3.zero without a transform behind it.
                SetupMovableUIParent();
                originalPosition = movableUIParent != null ? movableUIParent.localPosition : Vector3.zero;
                
                // Hide mobile input for all input fields
                HideMobileInputForAllFields();
                
                // Load keyboard sprite if not already loaded
                LoadKeyboardSprite();
                
                // Setup event passing for dynamically added input fields
                SetupInputFieldEventPassing();
                
                // Setup paste button
                SetupPasteButton();
                
                isInitialized = true;
            }
            else
            {
                Debug.LogError("No suitable canvas found or assigned!");
            }
        }

        /// <summary>
        /// Looks for a sprite named "Keyboard" in a Resources folder. If none is found,
        /// keyboardSprite stays null and CreateKeyboardOverlay builds nothing.
        /// </summary>
        private void LoadKeyboardSprite()
        {
            if (keyboardSprite == null)
            {
                keyboardSprite = Resources.Load<Sprite>("Keyboard");
                if (keyboardSprite == null)
                {
                    Debug.LogWarning("Keyboard sprite not found in Resources/Keyboard. Please ensure the keyboard image is placed in the correct folder.");
                }
            }
        }

        /// <summary>
        /// World-space canvases are skipped. If no canvas matches, targetCanvas keeps its previous
        /// value, which is null on the first run, and Initialize then logs an error.
        /// </summary>
        private void FindAndSetCanvas()
        {
            // Find any canvas in the scene that's set to Screen Space - Overlay or Screen Space - Camera
            Canvas[] canvases = FindObjectsOfType<Canvas>();
            foreach (Canvas c in canvases)
            {
                if (c.renderMode == RenderMode.ScreenSpaceOverlay || c.renderMode == RenderMode.ScreenSpaceCamera)
                {
                    targetCanvas = c.GetComponent<RectTransform>();
                    return;
                }
            }
        }

        /// <summary>
        /// Stretched anchors with a zero sizeDelta make the new parent cover the whole canvas, so
        /// reparented children keep their layout relative to the canvas area.
        /// </summary>
        private void SetupMovableUIParent()
        {
            if (targetCanvas == null) return;

            // Create a new GameObject to serve as our movable parent
            GameObject movableParent = new GameObject("MovableUIParent");
            movableUIParent = movableParent.AddComponent<RectTransform>();
            movableUIParent.SetParent(targetCanvas);
            
            // Set up the movable parent to match the canvas
            movableUIParent.anchorMin = Vector2.zero;
            movableUIParent.anchorMax = Vector2.one;
            movableUIParent.sizeDelta = Vector2.zero;
            movableUIParent.localPosition = Vector3.zero;

            // Move all existing children to the movable parent
            var children = new System.Collections.Generic.List<Transform>();
            foreach (Transform child in targetCanvas)
            {
                children.Add(child);
            }
            foreach (Transform child in children)
            {
                child.SetParent(movableUIParent);
            }
        }

        /// <summary>
        /// Passing true includes inactive objects, but only TMP fields that exist at initialization
        /// are changed, and IgnoreNativeMobileInput is not checked here.
        /// </summary>
        private void HideMobileInputForAllFields()
        {
            // Mobile input is always hidden
            foreach (var inputField in FindObjectsOfType<TMP_InputField>(true))
            {
                inputField.shouldHideMobileInput = true;
            }
        }

        /// <summary>
        /// Linear interpolation where t is elapsedTime divided by animationDuration. With 0.3
        /// seconds and 0.15 elapsed, the position is halfway. If the duration is zero or negative,
        /// the loop is skipped.
        /// </summary>
        private IEnumerator SmoothMove(Vector3 from, Vector3 to)
        {
            float elapsedTime = 0f;

            while (elapsedTime < animationDuration)
            {
                movableUIParent.localPosition = Vector3.Lerp(from, to, (elapsedTime / animationDuration));
                elapsedTime += Time.deltaTime;
                yield return null;
            }

            // The loop ends before t reaches 1, so this final assignment snaps exactly onto the
            // target.
            movableUIParent.localPosition = to;
        }

        private void Update()
        {
            if (!isInitialized) return;

            // Touch handling runs before the keyboard check in each frame.
            HandleLongPress();
            HandleKeyboardVisibility();
        }

        /// <summary>
        /// Acts only on changes. A true reading while keyboardVisible is already true, or a false
        /// reading while it is false, does nothing.
        /// </summary>
        private void HandleKeyboardVisibility()
        {
            bool isKeyboardCurrentlyVisible = IsKeyboardVisible();
            
            if (isKeyboardCurrentlyVisible)
            {
                if (!keyboardVisible)
                {
                    keyboardVisible = true;
                    AdjustUI();
                }
            }
            else
            {
                if (keyboardVisible)
                {
                    keyboardVisible = false;
                    ResetUI();
                }
            }
        }

        /// <summary>
        /// Follows only the first touch, and does nothing unless both buttons were created by
        /// SetupPasteButton. Raycasting needs an EventSystem in the scene.
        /// </summary>
        private void HandleLongPress()
        {
            if (pasteButton == null || copyButton == null) return;

            if (Input.touchCount > 0)
            {
                Touch touch = Input.GetTouch(0);
                
                if (touch.phase == TouchPhase.Began)
                {
                    // Check if we're touching an input field
                    PointerEventData pointerData = new PointerEventData(EventSystem.current);
                    pointerData.position = touch.position;

                    var results = new System.Collections.Generic.List<RaycastResult>();
                    EventSystem.current.RaycastAll(pointerData, results);

                    bool touchedInputField = false;
                    foreach (var result in results)
                    {
                        // The first raycast hit that carries either a TMP or a legacy input field
                        // starts the timer and records that field.
                        if (result.gameObject.GetComponent<TMP_InputField>() != null ||
                            result.gameObject.GetComponent<InputField>() != null)
                        {
                            touchedInputField = true;
                            isLongPressing = true;
                            longPressTimer = 0f;
                            longPressPosition = touch.position;
                            currentLongPressInputField = result.gameObject.GetComponent<RectTransform>();
                            break;
                        }
                    }

                    // If we didn't touch an input field or either button, hide both buttons
                    if (!touchedInputField && !IsClickingButton(touch.position))
                    {
                        pasteButton.SetActive(false);
                        copyButton.SetActive(false);
                    }
                }
                else if ((touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) && isLongPressing)
                {
                    isLongPressing = false;
                }
            }

            // The timer grows every frame while the press is tracked, whether or not the finger
            // moves. Clearing isLongPressing after showing the buttons means each press shows them
            // only once.
            if (isLongPressing)
            {
                longPressTimer += Time.deltaTime;
                if (longPressTimer >= longPressDuration)
                {
                    ShowPasteButton();
                    isLongPressing = false;
                }
            }
        }

        /// <summary>
        /// Returns false without raycasting when neither button is currently active.
        /// </summary>
        private bool IsClickingButton(Vector2 touchPosition)
        {
            if ((pasteButton == null || !pasteButton.activeSelf) && (copyButton == null || !copyButton.activeSelf))
                return false;

            PointerEventData pointerData = new PointerEventData(EventSystem.current);
            pointerData.position = touchPosition;

            var results = new System.Collections.Generic.List<RaycastResult>();
            EventSystem.current.RaycastAll(pointerData, results);

            foreach (var result in results)
            {
                if (result.gameObject == pasteButton || 
                    result.gameObject == copyButton ||
                    pasteButton.transform.IsChildOf(result.gameObject.transform) ||
                    copyButton.transform.IsChildOf(result.gameObject.transform))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Shows the paste button on every long press, and shows the copy button only when the
        /// field has a selection. Both are placed relative to the touch point converted into the
        /// canvas's local space.
        /// </summary>
        private void ShowPasteButton()
        {
            if (currentLongPressInputField == null || pasteButton == null || copyButton == null)
                return;

            // Check if there's selected text
            bool hasSelectedText = HasSelectedText(currentLongPressInputField);

            // Show/hide copy button based on selection
            copyButton.SetActive(hasSelectedText);
            
            // Always show paste button
            pasteButton.SetActive(true);

            // Convert long press position to local position in canvas
            Vector2 screenPoint = longPressPosition;
            Vector2 localPoint;
            // A null camera is the conversion used for Screen Space - Overlay canvases.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(targetCanvas, screenPoint, null, out localPoint);

            // Position paste button
            RectTransform pasteRect = pasteButton.GetComponent<RectTransform>();
            // Assigned as anchoredPosition, so the button lines up with the touch when the
            // prefab's anchors sit at the canvas pivot.
            pasteRect.anchoredPosition = localPoint + new Vector2(0, pasteButtonOffset);

            // If text is selected, position copy button to the left of paste button
            if (hasSelectedText)
            {
                RectTransform copyRect = copyButton.GetComponent<RectTransform>();
                float offset = pasteButtonWidth + buttonSpacing;
                // For example, with the local point (200, 100), an offset of 50, a width of 120
                // and spacing of 10, the paste button goes to (200, 150) and the copy button to
                // (70, 150).
                Vector2 copyPosition = new Vector2(localPoint.x - offset, localPoint.y + pasteButtonOffset);
                copyRect.anchoredPosition = copyPosition;
            }

            // Store reference to target input field
            StoreTargetInputField(pasteButton, currentLongPressInputField);
            if (hasSelectedText)
            {
                StoreTargetInputField(copyButton, currentLongPressInputField);
            }
        }

        /// <summary>
        /// A selection is non-empty when its anchor and focus differ. TMP fields are checked before
        /// legacy ones, and a RectTransform with neither kind returns false.
        /// </summary>
        private bool HasSelectedText(RectTransform inputField)
        {
            TMP_InputField tmpInput = inputField.GetComponent<TMP_InputField>();
            if (tmpInput != null)
            {
                return tmpInput.selectionAnchorPosition != tmpInput.selectionFocusPosition;
            }

            InputField regularInput = inputField.GetComponent<InputField>();
            if (regularInput != null)
            {
                return regularInput.selectionAnchorPosition != regularInput.selectionFocusPosition;
            }

            return false;
        }

        /// <summary>
        /// Copies only when the extracted text is non-empty, but hides both buttons in either case.
        /// </summary>
        private void HandleCopyButtonClick()
        {
            if (copyButton == null) return;

            PasteButtonHandler handler = copyButton.GetComponent<PasteButtonHandler>();
            if (handler == null || handler.TargetInputField == null) return;

            string selectedText = GetSelectedText(handler.TargetInputField);
            if (!string.IsNullOrEmpty(selectedText))
            {
                GUIUtility.systemCopyBuffer = selectedText;
            }

            copyButton.SetActive(false);
            pasteButton.SetActive(false);
        }

        /// <summary>
        /// Min and Max allow for selections made right to left. For example, anchor 7 and focus 3
        /// give start 3 and length 4.
        /// </summary>
        private string GetSelectedText(RectTransform inputField)
        {
            TMP_InputField tmpInput = inputField.GetComponent<TMP_InputField>();
            if (tmpInput != null)
            {
                int start = Mathf.Min(tmpInput.selectionAnchorPosition, tmpInput.selectionFocusPosition);
                int end = Mathf.Max(tmpInput.selectionAnchorPosition, tmpInput.selectionFocusPosition);
                return tmpInput.text.Substring(start, end - start);
            }

            InputField regularInput = inputField.GetComponent<InputField>();
            if (regularInput != null)
            {
                int start = Mathf.Min(regularInput.selectionAnchorPosition, regularInput.selectionFocusPosition);
                int end = Mathf.Max(regularInput.selectionAnchorPosition, regularInput.selectionFocusPosition);
                return regularInput.text.Substring(start, end - start);
            }

            return string.Empty;
        }

        /// <summary>
        /// The handler is added on first use and reused later, so each long press only overwrites
        /// the stored field.
        /// </summary>
        private void StoreTargetInputField(GameObject button, RectTransform inputField)
        {
            PasteButtonHandler handler = button.GetComponent<PasteButtonHandler>();
            if (handler == null)
            {
                handler = button.AddComponent<PasteButtonHandler>();
            }
            handler.SetTargetInputField(inputField);
        }

        /// <summary>
        /// Polled every frame by HandleKeyboardVisibility. While this returns false,
        /// keyboardVisible stays false and AdjustUI is not reached.
        /// </summary>
        private bool IsKeyboardVisible()
        {
            return false;
        }

        private void AdjustUI()
        {
            AdjustCanvasPosition();
        }

        private void ResetUI()
        {
            ResetCanvasPosition();
        }

        /// <summary>
        /// Does nothing when no field is focused or when the field already sits higher than
        /// keyboard height plus extraOffset, which makes the lift zero or negative.
        /// </summary>
        private void AdjustCanvasPosition()
        {
            if (movableUIParent == null) return;

            float keyboardHeight = GetKeyboardHeight();
            RectTransform activeInputField = GetActiveInputField();
            
            if (activeInputField != null)
            {
                // The screen y of the field's centre minus half its scaled height gives the bottom
                // edge for a field whose pivot is vertically centred.
                float inputFieldBottom = RectTransformUtility.WorldToScreenPoint(null, activeInputField.position).y;
                inputFieldBottom -= activeInputField.rect.height * activeInputField.lossyScale.y / 2f;

                // Example: a keyboard 900 high, an extraOffset of 10 and a field bottom at 400
                // give 510. On a 2000-pixel portrait screen the cap is 1400, so 510 is kept.
                float adjustAmount = keyboardHeight + extraOffset - inputFieldBottom;
                
                // Calculate max movement based on screen orientation
                float maxMovementPercentage = Screen.orientation == ScreenOrientation.LandscapeLeft || 
                                            Screen.orientation == ScreenOrientation.LandscapeRight 
                    ? landscapeMaxMovement 
                    : portraitMaxMovement;
                
                // Apply max movement limit
                float maxMovement = Screen.height * maxMovementPercentage;
                adjustAmount = Mathf.Min(adjustAmount, maxMovement);
                
                if (adjustAmount > 0)
                {
                    // Convert screen space movement to canvas space
                    float adjustAmountInCanvasSpace = (adjustAmount / Screen.height) * targetCanvas.rect.height;
                    Vector3 targetPosition = originalPosition + new Vector3(0, adjustAmountInCanvasSpace, 0);
                    
                    if (enableSmoothAnimation)
                    {
                        if (moveCoroutine != null)
                        {
                            StopCoroutine(moveCoroutine);
                        }
                        moveCoroutine = StartCoroutine(SmoothMove(movableUIParent.localPosition, targetPosition));
                    }
                    else
                    {
                        movableUIParent.localPosition = targetPosition;
                    }
                }
            }
        }

        /// <summary>
        /// Returns movableUIParent to originalPosition, animated or at once depending on
        /// enableSmoothAnimation, from wherever it currently sits, including partway through a
        /// lift.
        /// </summary>
        private void ResetCanvasPosition()
        {
            if (movableUIParent != null)
            {
                if (enableSmoothAnimation)
                {
                    if (moveCoroutine != null)
                    {
                        StopCoroutine(moveCoroutine);
                    }
                    moveCoroutine = StartCoroutine(SmoothMove(movableUIParent.localPosition, originalPosition));
                }
                else
                {
                    movableUIParent.localPosition = originalPosition;
                }
            }
        }

        /// <summary>
        /// TouchScreenKeyboard.area has a height of zero when no keyboard is reported, so the code
        /// falls back to a share of the screen. For example, a landscape screen 1080 high gives
        /// 1080 × 0.6 = 648.
        /// </summary>
        private float GetKeyboardHeight()
        {
            // Get the keyboard height in screen space
            float keyboardHeight = TouchScreenKeyboard.area.height;
            if (keyboardHeight <= 0)
            {
                // Fallback height based on screen size and orientation
                float screenPercentage = Screen.orientation == ScreenOrientation.LandscapeLeft || 
                                       Screen.orientation == ScreenOrientation.LandscapeRight 
                    ? 0.6f 
                    : 0.45f;
                keyboardHeight = Screen.height * screenPercentage;
            }

            // Convert to canvas space
            Canvas canvas = targetCanvas.GetComponent<Canvas>();
            // An overlay canvas returns the pixel height unchanged, while a camera canvas rescales
            // it by the canvas height divided by Screen.height.
            if (canvas.renderMode == RenderMode.ScreenSpaceOverlay)
            {
                return keyboardHeight;
            }
            else
            {
                return (keyboardHeight / Screen.height) * targetCanvas.rect.height;
            }
        }

        /// <summary>
        /// Returns the first focused field that has no IgnoreNativeMobileInput, checking legacy
        /// fields before TMP fields. FindObjectsOfType here looks only at active objects.
        /// </summary>
        private RectTransform GetActiveInputField()
        {
            // Check for Unity UI input fields
            foreach (InputField inputField in FindObjectsOfType<InputField>())
            {
                if (!inputField.GetComponent<IgnoreNativeMobileInput>() && inputField.isFocused)
                {
                    return inputField.GetComponent<RectTransform>();
                }
            }

            // Check for TextMeshPro input fields
            foreach (TMP_InputField inputField in FindObjectsOfType<TMP_InputField>())
            {
                if (!inputField.GetComponent<IgnoreNativeMobileInput>() && inputField.isFocused)
                {
                    return inputField.GetComponent<RectTransform>();
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the overlay once, anchored along the bottom edge and stretched across the width,
        /// and leaves it inactive. raycastTarget is false so it never takes touches.
        /// </summary>
        private void CreateKeyboardOverlay()
        {
            if (keyboardOverlay == null && keyboardSprite != null)
            {
                keyboardOverlay = new GameObject("KeyboardOverlay");
                keyboardImage = keyboardOverlay.AddComponent<Image>();
                RectTransform rtOverlay = keyboardOverlay.GetComponent<RectTransform>();
                rtOverlay.SetParent(targetCanvas, false);

                rtOverlay.anchorMin = new Vector2(0f, 0f);
                rtOverlay.anchorMax = new Vector2(1f, 0f);
                rtOverlay.pivot = new Vector2(0.5f, 0f);
                rtOverlay.anchoredPosition = Vector2.zero;

                keyboardImage.sprite = keyboardSprite;
                keyboardImage.type = Image.Type.Simple;
                keyboardImage.preserveAspect = true;
                keyboardImage.raycastTarget = false;

                // The value stored in desiredWidth is used as the height that keeps the sprite's
                // aspect at full screen width. For example, a 1000 × 400 sprite has a ratio of
                // 2.5, which gives a height of 432 on a screen 1080 wide.
                float ratio = keyboardSprite.rect.width / keyboardSprite.rect.height;
                float desiredWidth = Screen.width / ratio;
                rtOverlay.sizeDelta = new Vector2(0f, desiredWidth);

                keyboardOverlay.SetActive(false);
            }
        }

        /// <summary>
        /// Creates the overlay on demand and resizes it each time it is shown. If the sprite never
        /// loaded, creation is skipped and nothing appears.
        /// </summary>
        private void ShowKeyboardOverlay()
        {
            if (keyboardOverlay == null)
            {
                CreateKeyboardOverlay();
            }
            if (keyboardOverlay != null)
            {
                keyboardOverlay.SetActive(true);

                RectTransform rtOverlay = keyboardOverlay.GetComponent<RectTransform>();
                float ratio = keyboardSprite.rect.width / keyboardSprite.rect.height;
                float desiredWidth = Screen.width / ratio;
                // Caps the height at 45% of the screen height. For example, 1920 wide by 1080 high
                // with a ratio of 2.5 gives 768, which is capped to 486.
                float maxWidth = Screen.height * 0.45f; // Use a max percentage
                desiredWidth = Mathf.Min(desiredWidth, maxWidth);
                rtOverlay.sizeDelta = new Vector2(0f, desiredWidth);
            }
        }

        private void HideKeyboardOverlay()
        {
            if (keyboardOverlay != null)
            {
                keyboardOverlay.SetActive(false);
            }
        }

        /// <summary>
        /// Destroys the overlay object if one was created.
        /// </summary>
        private void OnDestroy()
        {
            if (keyboardOverlay != null)
            {
                Destroy(keyboardOverlay);
            }
        }

        /// <summary>
        /// Covers only active fields present at initialization and skips those marked with
        /// IgnoreNativeMobileInput.
        /// </summary>
        private void SetupInputFieldEventPassing()
        {
            // Handle Unity UI input fields
            foreach (var inputField in FindObjectsOfType<InputField>())
            {
                if (!inputField.GetComponent<IgnoreNativeMobileInput>())
                {
                    SetupEventPassing(inputField.gameObject);
                }
            }

            // Handle TextMeshPro input fields
            foreach (var inputField in FindObjectsOfType<TMP_InputField>())
            {
                if (!inputField.GetComponent<IgnoreNativeMobileInput>())
                {
                    SetupEventPassing(inputField.gameObject);
                }
            }
        }

        /// <summary>
        /// Fields outside any ScrollRect are left alone. For the rest, an EventTrigger that handles
        /// drags would take the drag away from the ScrollRect, so each drag phase is sent on to the
        /// ScrollRect's GameObject.
        /// </summary>
        private void SetupEventPassing(GameObject inputField)
        {
            var parentScrollRect = inputField.GetComponentInParent<ScrollRect>();
            if (parentScrollRect == null) return;

            EventTrigger eventTrigger = inputField.GetComponent<EventTrigger>();
            if (eventTrigger == null)
            {
                eventTrigger = inputField.AddComponent<EventTrigger>();
            }

            // Clearing removes any entries already on this EventTrigger, so only the three
            // forwarding entries remain.
            eventTrigger.triggers.Clear();

            // Add BeginDrag handler
            var beginDragEntry = new EventTrigger.Entry { eventID = EventTriggerType.BeginDrag };
            beginDragEntry.callback.AddListener((data) => {
                ExecuteEvents.Execute(parentScrollRect.gameObject, data, ExecuteEvents.beginDragHandler);
            });

            // Add Drag handler
            var dragEntry = new EventTrigger.Entry { eventID = EventTriggerType.Drag };
            dragEntry.callback.AddListener((data) => {
                ExecuteEvents.Execute(parentScrollRect.gameObject, data, ExecuteEvents.dragHandler);
            });

            // Add EndDrag handler
            var endDragEntry = new EventTrigger.Entry { eventID = EventTriggerType.EndDrag };
            endDragEntry.callback.AddListener((data) => {
                ExecuteEvents.Execute(parentScrollRect.gameObject, data, ExecuteEvents.endDragHandler);
            });

            eventTrigger.triggers.Add(beginDragEntry);
            eventTrigger.triggers.Add(dragEntry);
            eventTrigger.triggers.Add(endDragEntry);
        }

        /// <summary>
        /// Needs both prefabs. If either is missing, neither button is created, and HandleLongPress
        /// then returns at once on every frame.
        /// </summary>
        private void SetupPasteButton()
        {
            if (pasteButtonPrefab == null)
            {
                Debug.LogWarning("Paste button prefab is not assigned. Paste functionality will be disabled.");
                return;
            }

            if (copyButtonPrefab == null)
            {
                Debug.LogWarning("Copy button prefab is not assigned. Copy functionality will be disabled.");
                return;
            }

            // Instantiate paste button
            pasteButton = Instantiate(pasteButtonPrefab, targetCanvas);
            pasteButton.SetActive(false);

            // Configure paste button's RectTransform
            RectTransform pasteRect = pasteButton.GetComponent<RectTransform>();
            if (pasteRect != null)
            {
                pasteRect.sizeDelta = new Vector2(pasteButtonWidth, pasteButtonHeight);
            }

            // Instantiate copy button
            copyButton = Instantiate(copyButtonPrefab, targetCanvas);
            copyButton.SetActive(false);

            // Configure copy button's RectTransform
            RectTransform copyRect = copyButton.GetComponent<RectTransform>();
            if (copyRect != null)
            {
                copyRect.sizeDelta = new Vector2(pasteButtonWidth, pasteButtonHeight);
            }

            // Setup buttons with their respective click handlers
            SetupButton(pasteButton, HandlePasteButtonClick, "Paste");
            SetupButton(copyButton, HandleCopyButtonClick, "Copy");
        }

        /// <summary>
        /// A missing Button component is logged but the label is still set. Only a legacy Text
        /// child gets the label, so a TMP label keeps the prefab's text.
        /// </summary>
        private void SetupButton(GameObject button, UnityEngine.Events.UnityAction onClick, string buttonText)
        {
            // Setup button click handler
            Button buttonComponent = button.GetComponent<Button>();
            if (buttonComponent != null)
            {
                buttonComponent.onClick.AddListener(onClick);
            }
            else
            {
                Debug.LogError($"Button prefab must have a Button component! ({buttonText})");
            }

            // Set button text if it has a Text component
            Text buttonTextComponent = button.GetComponentInChildren<Text>();
            if (buttonTextComponent != null)
            {
                buttonTextComponent.text = buttonText;
            }
        }

        /// <summary>
        /// Returns without hiding the buttons when the clipboard is empty or no target has been
        /// stored.
        /// </summary>
        private void HandlePasteButtonClick()
        {
            if (pasteButton == null) return;

            PasteButtonHandler handler = pasteButton.GetComponent<PasteButtonHandler>();
            if (handler == null || handler.TargetInputField == null) return;

            string clipboardText = GUIUtility.systemCopyBuffer;
            if (string.IsNullOrEmpty(clipboardText)) return;

            // Insert text at cursor position
            TMP_InputField tmpInput = handler.TargetInputField.GetComponent<TMP_InputField>();
            if (tmpInput != null)
            {
                // A selection is replaced. For example, "hello world" with the selection 6 to 11
                // and the clipboard "there" becomes "hello there", with the caret at 11.
                if (tmpInput.selectionAnchorPosition != tmpInput.selectionFocusPosition)
                {
                    int start = Mathf.Min(tmpInput.selectionAnchorPosition, tmpInput.selectionFocusPosition);
                    int end = Mathf.Max(tmpInput.selectionAnchorPosition, tmpInput.selectionFocusPosition);
                    
                    tmpInput.text = tmpInput.text.Substring(0, start) + clipboardText + tmpInput.text.Substring(end);
                    tmpInput.caretPosition = start + clipboardText.Length;
                }
                else
                {
                    // With no selection, the text is inserted at the caret and the caret moves
                    // past the pasted text.
                    int caretPosition = tmpInput.caretPosition;
                    tmpInput.text = tmpInput.text.Substring(0, caretPosition) + clipboardText + tmpInput.text.Substring(caretPosition);
                    tmpInput.caretPosition = caretPosition + clipboardText.Length;
                }
            }
            else
            {
                InputField regularInput = handler.TargetInputField.GetComponent<InputField>();
                if (regularInput != null)
                {
                    if (regularInput.selectionAnchorPosition != regularInput.selectionFocusPosition)
                    {
                        int start = Mathf.Min(regularInput.selectionAnchorPosition, regularInput.selectionFocusPosition);
                        int end = Mathf.Max(regularInput.selectionAnchorPosition, regularInput.selectionFocusPosition);
                        
                        regularInput.text = regularInput.text.Substring(0, start) + clipboardText + regularInput.text.Substring(end);
                        regularInput.caretPosition = start + clipboardText.Length;
                    }
                    else
                    {
                        int caretPosition = regularInput.caretPosition;
                        regularInput.text = regularInput.text.Substring(0, caretPosition) + clipboardText + regularInput.text.Substring(caretPosition);
                        regularInput.caretPosition = caretPosition + clipboardText.Length;
                    }
                }
            }

            pasteButton.SetActive(false);
            copyButton.SetActive(false);
        }

        // Component to store reference to the input field
        private class PasteButtonHandler : MonoBehaviour
        {
            public RectTransform TargetInputField { get; private set; }

            public void SetTargetInputField(RectTransform inputField)
            {
                TargetInputField = inputField;
            }
        }
    }
}
