/*
 * Builds a horizontal row of 3D previews under pivot, one for each choice prefab, and lets one
 * player step through them. The pivot slides so that the selected preview sits where the pivot
 * started. Start caches positions, builds the previews, disables the component and sends
 * OnGUIFocus; Focus then waits one frame, re-enables it and selects currentIndex. Update reads the
 * player's menu action: left, right and page moves go through PickNext and SelectChoice, up and
 * down go to menuList, and submit, alt and cancel call virtual hooks and then broadcast a message.
 * Previews are named by their index, which is how SelectChoice finds a prefab's preview under
 * pivot.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using DG.Tweening;
using SkyRogueModTool;

public class Chooser : MonoBehaviour
{

    public Transform pivot;
    public Transform[] arrows;
    public TextMesh label_name;
    public TextMesh label_desc;
    public TextMesh label_loadoutStats;
    public TextMesh label_weaponStats;
    public TextMesh label_guidanceStats;
    public GameObject visualLabelPrefab;
    public List<GameObject> choicePrefabs;

    public MenuList menuList;

    public AudioClip moveSound;

    public bool onlyShowCurrentChoice;

    /// <summary>
    /// Raised from SelectChoice with the clamped index and its prefab, only when a preview child
    /// with that index name exists.
    /// </summary>
    public delegate void OnChoiceSelected(int index, GameObject prefab);
    public event OnChoiceSelected onChoiceSelected;

    protected int currentIndex = 0;

    /// <summary>
    /// Indexes choicePrefabs directly, so the getter needs a non-empty list.
    /// </summary>
    public GameObject currentSelectedPrefab
    {
        get
        {
            return choicePrefabs[currentIndex];
        }
        set
        {
            // A prefab not in the list gives IndexOf -1, which becomes index 0; setting this does
            // not call SelectChoice, so previews and labels change only on the next selection or
            // focus.
            currentIndex = Mathf.Max(0, choicePrefabs.IndexOf(value));
        }
    }

    /// <summary>
    /// Last preview found by SelectChoice; null before any selection or when no child matched the
    /// index.
    /// </summary>
    public Transform currentSelectedVisual
    {
        get
        {
            return currentVisual;
        }
    }

    /// <summary>
    /// Child path handed to PrefabUtils.GetGraphicsRoot to find the mesh to preview.
    /// </summary>
    public string graphicsLocation = "graphics/mesh";
    public float spacing = 2.0f;
    /// <summary>
    /// Each preview is fitted between these sizes by Utils.ScaleToBounds after placement.
    /// </summary>
    public Vector3 maxBounds = new Vector3(5, 5, 5);
    public Vector3 minBounds = Vector3.zero;

    protected Vector3 originalPosition;
    protected Vector3 pivotOrigin;
    protected Vector3 lastDestination;
    protected bool enableMove = true;
    protected readonly float visualRotateSpeed = 180.0f;
    protected Transform currentVisual;
    protected AudioSource audioSource;
    protected GUITemplate template;
    protected bool resetInput;
    /// <summary>
    /// Stays -1 until Start asks HackMenuPlayer for the owning player.
    /// </summary>
    protected int playerNumber = -1;

    public bool IsInitialized
    {
        get;
        private set;
    }

    public void Awake()
    {

    }

    /// <summary>
    /// Start must run before Focus, because Focus and SelectChoice rely on pivotOrigin,
    /// lastDestination and the previews built here.
    /// </summary>
    void Start()
    {
        playerNumber = HackMenuPlayer.GetPlayerNumber(transform);
        template = GetComponent<GUITemplate>();

        originalPosition = transform.position;
        pivotOrigin = pivot.localPosition;
        lastDestination = pivotOrigin;

        // Arrows are shown only when there are at least two choices, since with one there is
        // nothing to step to.
        bool enableArrows = true;
        if (arrows.Length > 0)
        {
            if (choicePrefabs.Count < 2)
            {
                enableArrows = false;
            }
        }
        foreach (Transform arrow in arrows)
        {
            if (arrow != null)
            {
                arrow.gameObject.SetActive(enableArrows);
            }
        }


        // Sound source lookup order: this object, then the menuList's object, then any child of
        // the hierarchy root.
        if (GetComponent<AudioSource>() != null)
        {
            audioSource = GetComponent<AudioSource>();
        }
        else if (menuList != null)
        {
            audioSource = menuList.GetComponent<AudioSource>();
        }
        else
        {
            audioSource = transform.root.GetComponentInChildren<AudioSource>();
        }

        SetupVisuals();
        // Disabled so Update reads no input until focus; Focus turns it back on.
        enabled = false;

        IsInitialized = true;

        // Sent without DontRequireReceiver, which holds because this component defines OnGUIFocus
        // itself.
        gameObject.SendMessage("OnGUIFocus");
    }

    void Update()
    {
        // Focus sets resetInput, so the first Update after gaining focus is skipped and the press
        // that moved focus here is not also read as a move or submit.
        if (resetInput)
        {
            resetInput = false;
            return;
        }

        MenuAction menuAction = InputHelper.GetMenuAction(playerNumber);
        if (menuAction == MenuAction.Right)
        {
            PickNext(1);
        }
        if (menuAction == MenuAction.Left)
        {
            PickNext(-1);
        }
        if (menuAction == MenuAction.PageRight)
        {
            PickNext(5);
        }
        if (menuAction == MenuAction.PageLeft)
        {
            PickNext(-5);
        }
        // Up and down are only handled when this chooser belongs to a menuList.
        if (menuList != null)
        {
            if (menuAction == MenuAction.Up)
            {
                menuList.NextChooser(-1);
            }
            else if (menuAction == MenuAction.Down)
            {
                menuList.NextChooser(1);
            }
        }
        if (menuAction == MenuAction.Submit)
        {
            this.Submit();
            gameObject.SendMessage("OnGUISubmit", SendMessageOptions.DontRequireReceiver);
        }
        if (menuAction == MenuAction.AltAction)
        {
            this.AltAction();
            gameObject.SendMessage("OnGUIAltAction", SendMessageOptions.DontRequireReceiver);
        }
        if (menuAction == MenuAction.Cancel)
        {
            this.Cancel();
            gameObject.SendMessage("OnGUICancel", SendMessageOptions.DontRequireReceiver);
        }

        if (currentVisual != null)
        {
            // Spins the selected preview at 90 degrees per second around its local up axis.
            currentVisual.Rotate(0, Time.deltaTime * 90f, 0);
        }
    }

    public virtual void OnGUIFocus()
    {
        StartCoroutine(Focus());
    }

    /// <summary>
    /// The one-frame wait lets the component that gave up focus finish its own frame before this
    /// one starts reading input.
    /// </summary>
    public IEnumerator Focus()
    {
        yield return Utils.waitForEndOfFrame;

        enabled = true;
        resetInput = true;
        gameObject.SetActive(true);

        // Keeps the index valid if the list shrank, e.g. index 7 with 5 prefabs becomes 4.
        currentIndex = Mathf.Clamp(currentIndex, 0, choicePrefabs.Count - 1);
        SelectChoice(currentIndex);
    }

    /// <summary>
    /// Stops input and undoes the Update spin so the preview rests facing forward.
    /// </summary>
    public virtual void OnGUILoseFocus()
    {
        enabled = false;

        if (currentVisual != null)
        {
            currentVisual.localRotation = Quaternion.identity;
        }
    }

    /// <summary>
    /// Old previews and labels are destroyed first; a null prefab is logged and skipped, leaving no
    /// child with that index name, so selecting it later finds no preview.
    /// </summary>
    public void SetupVisuals()
    {
        Clear();

        for(int i = 0; i < choicePrefabs.Count; i++)
        {
            var prefab = choicePrefabs[i];
            // The loop index is still passed to SetupVisual, so a preview's name and position
            // always match its slot in choicePrefabs.
            if (prefab == null)
            {
                Debug.LogError("Null prefab on chooser: " + this.gameObject.name);
                continue;
            }
            SetupVisual(prefab, i);
        }
    }

    void SetupVisual(GameObject prefab, int index)
    {
        if (prefab == null)
        {
            Debug.LogError("Can't create visual for a null prefab, index: " + index);
        }

        // The upgrade level comes from an Upgrader on the prefab when present, else from the level
        // recorded for the prefab's mod alias.
        int upgradeLevel = 0;

        var ai = prefab.GetComponent<AircraftItem>();
        var upgrader = prefab.GetComponent<Upgrader>();
        if (upgrader != null)
        {
            upgradeLevel = upgrader.GetUpgradeLevel();
        }
        else
        {
            var alias = SkyRogueModLoader.GetAlias(prefab.name);
            upgradeLevel = Upgrader.GetUpgradeLevel(alias);
        }

        // Weapons without a "graphics" child are previewed with their bullet prefab's graphics
        // instead.
        GameObject graphics_prefab = prefab;
        var seekerLevel = prefab.transform.Find("graphics");
        var weapon = prefab.GetComponent<Weapon>();
        if (weapon != null && seekerLevel == null)
        {
            graphics_prefab = weapon.bulletPrefab;
        }

        var visualPrefab = PrefabUtils.GetGraphicsRoot(graphics_prefab, graphicsLocation);
        if (visualPrefab != null)
        {
            var go = visualPrefab.gameObject;
            GameObject visual = Instantiate(go, pivot.position, pivot.rotation, pivot);
            visual.name = index.ToString();

            if (visual.GetComponent<Renderer>() != null) visual.GetComponent<Renderer>().enabled = true;
            PrefabUtils.PrepareVisualPrefab(visual);
            visual.transform.localScale = Vector3.one;
            // Preview i sits i * spacing to the right, scaled by the parent's world x scale; e.g.
            // index 3, spacing 2 and parent scale 0.5 put it 3 world units right.
            visual.transform.position = pivot.position + (Vector3.right * index * spacing * pivot.parent.lossyScale.x);
            Utils.SetLayerRecursively(visual, LayerMask.NameToLayer("GUI"));
            // Runs after the localScale reset, so fitting starts from the prefab's own size.
            Utils.ScaleToBounds(visual.transform, maxBounds, minBounds);

            // Skin items keep their own materials; everything else gets team material 2 when this
            // object's name contains "eropedia", otherwise team material 1.
            bool shouldUseTeamSkin = (ai == null) || (ai.slot != AircraftSlot.Skin);
            if (shouldUseTeamSkin)
            {
                if (this.name.Contains("eropedia"))
                {
                    TeamSettings.Instance.SetTeamMaterial(visual, 2);
                }
                else
                {
                    TeamSettings.Instance.SetTeamMaterial(visual, 1);
                }
            }

            // Labels appear only from level 2 up, reading e.g. "Mk 2"; they are named
            // "upgrade_level", so SelectChoice's lookup by index name never picks them up.
            if (visualLabelPrefab != null && upgradeLevel > 1)
            {
                var upgradeLabel = GameObject.Instantiate(visualLabelPrefab, visual.transform.position, Quaternion.identity);
                upgradeLabel.transform.SetParent(pivot);
                upgradeLabel.name = "upgrade_level";
                Utils.SetLayerRecursively(upgradeLabel, LayerMask.NameToLayer("GUI"));

                // The label prefab must have a TextMesh on its first child.
                var label = upgradeLabel.transform.GetChild(0).GetComponent<TextMesh>();
                label.text = "Mk " + upgradeLevel;
            }
        }
    }

    public virtual void SelectChoice(int index)
    {
        if (choicePrefabs.Count < 1)
        {
            Debug.LogWarning("Tried to choose on a chooser with no options!");
            return;
        }

        // An out-of-range index is clamped, not wrapped; wrapping happens earlier in PickNext.
        index = Mathf.Clamp(index, 0, choicePrefabs.Count - 1);

        // Completing the old preview's tweens and zeroing its rotation leaves it still and facing
        // forward after it stops spinning.
        if (currentVisual != null)
        {
            currentVisual.DOComplete();
            currentVisual.localRotation = Quaternion.identity;
        }

        // Looks the preview up by the name SetupVisual gave it, its index as text.
        currentVisual = pivot.Find(index.ToString());
        if (currentVisual != null)
        {
            GameObject currentVisualObject = currentVisual.gameObject;
            GameObject prefab = choicePrefabs[index];

            // The pivot moves left by the selected preview's offset, so that preview lands at
            // pivotOrigin; e.g. index 2 with spacing 2 gives pivotOrigin minus 4 on x.
            Vector3 newPos = pivotOrigin - Vector3.right * (float)index * spacing;
            // In single-choice mode every pivot child is hidden, upgrade labels included, and the
            // pivot jumps to its target; the selected preview is shown again below.
            if (onlyShowCurrentChoice)
            {
                for (int i = 0; i < pivot.childCount; i++)
                {
                    pivot.GetChild(i).gameObject.SetActive(false);
                }
                pivot.transform.localPosition = newPos;
                lastDestination = newPos;
            }
            else
            {
                // Snapping to the previous target before tweening means a slide cut short by a
                // fast second move restarts from where the first one was heading, not from midway.
                pivot.transform.localPosition = lastDestination;
                lastDestination = newPos;
                pivot.DOLocalMove(newPos, 1.0f);
            }
            currentVisualObject.gameObject.SetActive(true);

            UpdateCurrentItemGUI(prefab);

            if (onChoiceSelected != null)
            {
                onChoiceSelected(index, prefab);
            }
        }
    }

    /// <summary>
    /// Only assigned labels are written; a null prefab leaves every label unchanged.
    /// </summary>
    public void UpdateCurrentItemGUI(GameObject prefab)
    {
        if (prefab != null)
        {
            AircraftItem ai = prefab.GetComponent<AircraftItem>();

            if (label_name != null || label_desc != null)
            {
                Description description = PrefabUtils.GetDescription(prefab);
                if (label_name != null)
                {
                    label_name.text = description.combinedName + Fighter.GetUpgradeSuffix(prefab);
                }
                if (label_desc != null)
                {
                    // The short description is shown only when the language is "en"; any other
                    // language blanks it.
                    if (Localization.currentLanguage == "en")
                    {
                        label_desc.text = description.shortDescription;
                    }
                    else
                    {
                        label_desc.text = string.Empty;
                    }
                }
            }

            // Loadout stats are written before the weapon block because that block may append
            // guidance stats to this same label.
            if (label_loadoutStats != null)
            {
                if (ai != null)
                {
                    label_loadoutStats.text = ai.GetStats();
                }
                else
                {
                    label_loadoutStats.text = string.Empty;
                }
            }

            if (label_weaponStats != null)
            {
                Weapon weapon = prefab.GetComponent<Weapon>();
                if (weapon != null)
                {
                    label_weaponStats.text = weapon.GetStats(-1);
                    // Guidance stats go to their own label when it is assigned, else they are
                    // appended to label_loadoutStats.
                    if (label_guidanceStats != null) label_guidanceStats.text = weapon.GetGuidanceStats();
                    else if (label_loadoutStats != null) label_loadoutStats.text += "\n" + weapon.GetGuidanceStats();
                }
                else
                {
                    label_weaponStats.text = string.Empty;
                    if (label_guidanceStats != null) label_guidanceStats.text = string.Empty;
                }
            }
        }
    }

    /// <summary>
    /// Wraps to the opposite end instead of by modulo: with 5 choices, index 3 plus 5 gives 8 and
    /// becomes 0, and index 1 minus 5 gives -4 and becomes 4.
    /// </summary>
    void PickNext(int increment)
    {
        currentIndex += increment;
        if (currentIndex >= choicePrefabs.Count)
        {
            currentIndex = 0;
        }
        else if (currentIndex < 0)
        {
            currentIndex = choicePrefabs.Count - 1;
        }

        GUIAudio.Play(GUIAudioKey.Move);

        // Forward moves nudge arrows[0] and backward moves nudge arrows[1].
        if (arrows.Length > 0)
        {
            int index = 0;
            if (increment < 0)
            {
                index = 1;
            }
            Transform arrow = arrows[index];
            StartCoroutine(doNudgeArrow(arrow));
        }

        SelectChoice(currentIndex);
    }

    /// <summary>
    /// Completing earlier tweens first puts the arrow back at rest, so repeated presses don't add
    /// up their offsets.
    /// </summary>
    IEnumerator doNudgeArrow(Transform arrow)
    {
        if (arrow != null)
        {
            arrow.DOComplete();
            yield return Utils.waitForEndOfFrame;
            // From() starts the arrow 0.1 units along its forward axis and eases it back to its
            // rest position over 0.2 seconds.
            arrow.DOLocalMove(arrow.localPosition + (arrow.forward * 0.1f), 0.2f).From();
        }
    }

    /// <summary>
    /// Removes every pivot child, previews and upgrade labels alike.
    /// </summary>
    public void Clear()
    {
        foreach (Transform child in pivot)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Empty by default; Update calls these hooks before sending the matching OnGUI message.
    /// </summary>
    public virtual void Submit()
    {

    }

    public virtual void Cancel()
    {

    }

    public virtual void AltAction()
    {

    }

    /// <summary>
    /// Gizmo boxes drawn at the first two preview positions are half of maxBounds in size; the
    /// selected preview's combined-bounds extents are drawn in green.
    /// </summary>
    void OnDrawGizmos()
    {
        // Chooser visual bounds
        Vector3 size = this.maxBounds / 2f;
        // The second box uses spacing unscaled, unlike SetupVisual, which multiplies it by the
        // parent's x scale.
        Gizmos.DrawWireCube(pivot.position, size);
        Gizmos.DrawWireCube(pivot.position + (Vector3.right * spacing), size);
        if (currentVisual != null)
        {
            var bounds = Utils.GetCombinedBounds(currentVisual.gameObject);
            Gizmos.color = Color.green;
            Gizmos.DrawWireCube(currentVisual.position, bounds.extents);
        }
	}
}
