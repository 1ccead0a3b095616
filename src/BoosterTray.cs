/*
 * Spawns one DraggableBooster per configured prefab along a tray, then runs the dragging of
 * boosters onto the board from per-frame pointer input. A press that hits a booster either reports
 * a cooldown tap or, when the booster can activate, starts a drag. While the press is held, the
 * booster's graphics follow the pointer and preview on the tile beneath. On release the booster is
 * used on that tile if allowed, then either snaps back or, if it began an activation, is handed to
 * OnBoosterStartUsing listeners. Board events re-check each booster's availability, and
 * LimitBoosterToTile can pin a booster to one tile.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DG.Tweening;

public class BoosterTray : MonoBehaviour
{
    [SerializeField]
    private Sprite boosterBackgroundSprite;

    [SerializeField]
    private float boosterDraggingUpOffset = 3;

    [SerializeField]
    private float boosterDragSpeed = 10;

    [SerializeField]
    private float boosterSnapbackDuration = 0.1f;

    [SerializeField]
    private List<DraggableBooster> availableBoosters;

    [SerializeField]
    private float trayLength = 30;

    [SerializeField]
    private float boosterScale = 1.5f;

    [SerializeField]
    private float boosterEntryScale = 1.5f;

    private BaseInput input;
    private bool inputBlocked;
    private DraggableBooster draggingBooster;
    private Board board;
    private bool isInit;
    private List<DraggableBooster> boosterInstances;
    /// <summary>
    /// Optional per-booster tile restriction; a booster without an entry may be used on any tile.
    /// </summary>
    private Dictionary<DraggableBooster, BoardTile> allowedTiles;

    public event Action OnBoosterStartDragging;
    public event Action OnBoosterStopDragging;
    public event Action<DraggableBooster> OnBoosterStartUsing;
    public event Action<DraggableBooster> OnBoosterUsed;
    public event Action<DraggableBooster> OnBoosterCooldownTapped;

    /// <summary>
    /// Calls CanActivate, which also refreshes each booster's active or inactive look as a side
    /// effect.
    /// </summary>
    public bool HasActiveBooster
    {
        get
        {
            foreach (var booster in boosterInstances)
                if (booster.CanActivate())
                    return true;
            return false;
        }
    }
    /// <summary>
    /// True when some booster still has uses and a target but is waiting out its cooldown.
    /// </summary>
    public bool HasUsableBoosterOnCooldown
    {
        get
        {
            foreach (var booster in boosterInstances)
                if (booster.IsOnCooldown && booster.HasTarget())
                    return true;
            return false;
        }
    }

    public void Init(Board board)
    {
        if (isInit)
            return;

        input = BaseInput.GetInput();

        this.board = board;

        // Placing shapes or clearing specials can change whether boosters have targets, so
        // availability is checked again after each.
        board.OnShapePlaced += (s) => { CheckBoosterActive(); };
        board.OnSpecialCleared += (i) => { CheckBoosterActive(); };

        // Init all boosters here
        CreateBoosters();

        isInit = true;
    }

    public Dictionary<BoosterType, int> GetBoosterAmounts()
    {
        Dictionary<BoosterType, int> dict = new Dictionary<BoosterType, int>();

        foreach (var booster in boosterInstances)
        {
            // Add throws if two instances share a BoosterType, so each type must appear once in
            // availableBoosters.
            dict.Add(booster.BoosterType, booster.AmountOfUses);
        }

        return dict;
    }

    public void OverrideBoosterAmount(BoosterType boosterType, int amount)
    {
        foreach (var booster in boosterInstances)
        {
            if (booster.BoosterType == boosterType)
            {
                booster.SetBoosterAmount(amount);
                // A zero amount hides the booster from the tray; any other amount, including a
                // negative one, shows it.
                if (amount == 0)
                    booster.gameObject.SetActive(false);
                else
                    booster.gameObject.SetActive(true);
            }
        }
    }

    public void BlockInput()
    {
        inputBlocked = true;
    }

    public void UnblockInput()
    {
        inputBlocked = false;
    }

    public void ResetAllBoosterCooldowns()
    {
        foreach (var booster in boosterInstances)
        {
            booster.ForceResetCooldown();
        }
    }

    public void DeactivateBoosters()
    {
        foreach (var booster in boosterInstances)
        {
            booster.gameObject.SetActive(false);
        }
    }

    public void ReactivateBooster<T>() where T : DraggableBooster
    {
        foreach (var booster in boosterInstances)
        {
            if (booster is T)
                booster.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Add throws if the same booster is limited twice, and T is not constrained, so a type
    /// matching no booster adds nothing.
    /// </summary>
    public void LimitBoosterToTile<T>(BoardTile tile)
    {
        if (allowedTiles == null)
            allowedTiles = new Dictionary<DraggableBooster, BoardTile>();

        foreach (var booster in boosterInstances)
        {
            if (booster is T)
                allowedTiles.Add(booster, tile);
        }
    }

    public Transform GetBoosterTransform<T>() where T : DraggableBooster
    {
        foreach (var booster in boosterInstances)
        {
            if (booster is T)
                return booster.transform;
        }
        Debug.LogError("Couldn't find booster of type " + typeof(T));
        return null;
    }

    public void CheckBoosterActive()
    {
        foreach (var booster in boosterInstances)
        {
            // The return value is ignored; the call is made for CanActivate's refresh of cooldown
            // state and visuals.
            booster.CanActivate();
        }
    }

    private void RaiseBoosterUsed(DraggableBooster booster)
    {
        OnBoosterUsed?.Invoke(booster);

        // GA - @type: Booster type
        Events.EventAggregator.Publish(new Events.BoosterUsedMessage() { type = booster.BoosterType });
    }

    void CreateBoosters()
    {
        boosterInstances = new List<DraggableBooster>();

        //Calculate the position to place the boosters on the tray
        for (int i = 0; i < availableBoosters.Count; i++)
        {
            // Spaces the boosters evenly with equal gaps at both ends: trayLength 30 with two
            // boosters gives factor 10 and x offsets -15 + 10 = -5 and -15 + 20 = 5.
            var factor = trayLength / (availableBoosters.Count + 1);
            var offset = new Vector3(-trayLength / 2 + factor * (i + 1), 0, 0);

            //Create the booster, visible in the tray
            var booster = Instantiate<DraggableBooster>(availableBoosters[i]);
            booster.gameObject.name = availableBoosters[i].name;
            booster.transform.SetParent(transform);
            booster.transform.localPosition = offset;
            booster.transform.localScale = new Vector3(boosterEntryScale, boosterEntryScale, boosterEntryScale);
            booster.GraphicsParent.localEulerAngles = board.transform.localEulerAngles;

            booster.Init(board, boosterScale);
            // Replaces the entry scale set above; by this point Init has already applied
            // boosterScale to the graphics child.
            booster.transform.localScale = new Vector3(board.TileSize, board.TileSize, board.TileSize);
            booster.OnBoosterActivated += RaiseBoosterUsed;

            boosterInstances.Add(booster);

            //Creates a "background" sprite for the booster
            GameObject boosterBackground = new GameObject("BoosterBackground" + (i + 1));
            var spriteRenderer = boosterBackground.AddComponent<SpriteRenderer>();
            spriteRenderer.sprite = boosterBackgroundSprite;
            boosterBackground.transform.SetParent(transform);
            boosterBackground.transform.localPosition = offset;
            boosterBackground.transform.localScale = new Vector3(boosterEntryScale, boosterEntryScale, 2);
        }
    }

    void Update()
    {
        if (!isInit || inputBlocked)
            return;

        //We start pressing something
        if (input.IsPressing())
        {
            if (draggingBooster == null)
            {
                Ray ray = Camera.main.ScreenPointToRay(input.GetPointerPosition());

                //Check if we're pressing on a booster
                RaycastHit2D hit = Physics2D.GetRayIntersection(ray);

                if (hit.collider != null)
                {
                    DraggableBooster hitBooster = hit.collider.transform.GetComponent<DraggableBooster>();

                    if (hitBooster != null)
                    {
                        // The cooldown tap fires only on the frame the press begins, not on every
                        // frame the press is held.
                        if (input.IsPressingDown() && hitBooster.IsOnCooldown)
                            if (OnBoosterCooldownTapped != null)
                                OnBoosterCooldownTapped(hitBooster);

                        if (hitBooster.CanActivate())
                        {
                            //We are, start dragging
                            draggingBooster = hitBooster;
                            draggingBooster.StartDragging();
                            if (OnBoosterStartDragging != null)
                                OnBoosterStartDragging();
                        }
                    }
                }

            }
            else //We're already pressing an item, move the item as defined by input movement
            {
                Vector3 pos = input.GetPointerPosition();
                // The fixed depth of 8 passed to ScreenToWorldPoint sets how far from the camera
                // the pointer is projected.
                pos.z = 8;

                // Moves at most boosterDragSpeed * deltaTime per frame toward a point raised by
                // boosterDraggingUpOffset above the pointer, so fast pointer moves are followed
                // gradually.
                draggingBooster.GraphicsParent.position = Vector3.MoveTowards(draggingBooster.GraphicsParent.position, Camera.main.ScreenToWorldPoint(pos) + new Vector3(0, boosterDraggingUpOffset, 0), boosterDragSpeed * Time.deltaTime);

                BoardTile tile = draggingBooster.CheckForBoardTileHit();

                if (tile != null)
                    if (allowedTiles == null || !allowedTiles.ContainsKey(draggingBooster) || tile == allowedTiles[draggingBooster])
                    {
                        draggingBooster.PreviewEffectOnTile(tile);
                        // Returning here skips the HidePreview below, which runs when there is no
                        // tile or the tile is not the one this booster is limited to.
                        return;
                    }

                draggingBooster.HidePreview();

            }
        }
        else if (draggingBooster != null)
        {
            //We've stopped dragging
            BoardTile tile = draggingBooster.CheckForBoardTileHit();

            if (tile != null)
                if (allowedTiles == null || !allowedTiles.ContainsKey(draggingBooster) || tile == allowedTiles[draggingBooster])
                    draggingBooster.UseBoosterAt(tile);

            // IsActivating is set only by a UseBoosterAt that starts an animation; if no use
            // began, the booster glides back to its slot and the drag ends here.
            if (!draggingBooster.IsActivating)
            {
                draggingBooster.GraphicsParent.DOLocalMove(Vector3.zero, boosterSnapbackDuration);
                draggingBooster.EndDragging();
            }
            else
            {
                if (OnBoosterStartUsing != null)
                    OnBoosterStartUsing(draggingBooster);

                draggingBooster.HidePreview();
            }

            if (OnBoosterStopDragging != null)
                OnBoosterStopDragging();

            // Cleared on every release so the next press starts with a new hit test.
            draggingBooster = null;
        }
    }
}
