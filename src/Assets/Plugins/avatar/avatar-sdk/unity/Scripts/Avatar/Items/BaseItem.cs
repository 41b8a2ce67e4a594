/*
 * Base behaviour for networked level items. Each enabled instance joins a shared static registry
 * that range queries scan. Each item pulls its state and config data, faces one of four
 * quarter-turn rotations, and relays moves and interactions over the network. Clients build from
 * the record matching the synced unique id, while InitItem sets that id from given state and runs
 * the same Setup. UpdateItem works only on the server: it broadcasts by ClientRpc and applies the
 * change locally, so both sides end with the same tiles and transform. Interact checks
 * InteractingAllowed, then uses a TargetRpc so only the interacting client plays the feedback and
 * any subclass reaction.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace DraroZo.Avatar
{
  public abstract class BaseItem : NetworkedAvatarMonoBehaviour, INetworkInteractable, IRequireServerOperation, IDragAndDroppable
  {
    /// <summary>
    /// Holds each instance that is currently enabled. OnEnable adds it and OnDisable removes it, so
    /// disabled or destroyed items drop out of range queries.
    /// </summary>
    private static List<BaseItem> _allItems = new List<BaseItem>();

    /// <summary>
    /// Scans every enabled item and compares squared distances, so no square root is needed, and an
    /// item exactly at the range counts. Example: range 3 gives sqrRange 9, so an item 2 across and
    /// 2 up (squared 8) is included. Each call returns a new list, which is empty if nothing
    /// matches.
    /// </summary>
    public static List<BaseItem> GetItemsInRange(Vector3 position, float range)
    {
      List<BaseItem> inRange = new List<BaseItem>();

      float sqrRange = range * range;
      for (int i = 0; i < _allItems.Count; i++)
      {
        if (Vector3.SqrMagnitude(_allItems[i].transform.position - position) <= sqrRange)
        {
          inRange.Add(_allItems[i]);
        }
      }
      return inRange;
    }

    #region IInteractable
    [SerializeField]
    private int _interactablePriority;
    public int Priority
    {
      get { return _interactablePriority; }
      set { _interactablePriority = value; }
    }

    /// <summary>
    /// Item interactions may be chained, and a chained interaction ends the previous one.
    /// </summary>
    public bool AllowChainedInteractions { get { return true; } }
    public bool EndPreviousInteractionOnChainedInteractions { get { return true; } }
    #endregion

    public virtual bool RequireMovement { get { return false; } }

    [SerializeField]
    protected Animator _animator;
    public ItemStateData ItemStateData { get { return _itemStateData; } }

    protected ItemStateData _itemStateData;

    public ItemConfigData ConfigData { get { return _configData; } }

    protected ItemConfigData _configData;

    /// <summary>
    /// Synced from server to clients so GetStateData on a client can find the matching state
    /// record.
    /// </summary>
    [SyncVar]
    protected long _uniqueId;


    #region INetworkInteractable
    public NetworkIdentity NetworkIdentity { get { return _networkIdentity; } }
    #endregion

    protected Audio.InteractableAudioHandler _audioHandler;

    #region IDragAndDroppable
    public virtual Animator DragAndDropAnimator { get { return null; } }
    public virtual float DragInputHoldTime { get { return -1; } }
    public virtual bool AllowWorldViewScrolling { get { return true; } }
    public virtual Vector2 DragInputDirectionality { get { return Vector2.zero; } }
    public event GhostIndicatorDragEvent DragAndDropBegun;
    public event GhostIndicatorDragEvent DragAndDropUpdated;
    public event GhostIndicatorDragEvent DragAndDropEnded;
    /// <summary>
    /// Dragging is blocked whenever repositioning is turned off in the inspector.
    /// </summary>
    public bool BlockDragAndDrop { get { return !_allowRepositioning; } }
    #endregion

    [SerializeField]
    protected float _dragInputHoldTime = 0.5f;
    [SerializeField]
    protected bool _allowRepositioning = true;


    #region Unity events
    protected virtual void Awake() {
      _audioHandler = GetComponent<Audio.InteractableAudioHandler>();
    }

    protected virtual void OnEnable()
    {
      _allItems.Add(this);
    }

    protected virtual void OnDisable()
    {
      _allItems.Remove(this);
    }

    protected virtual void OnDestroy()
    {
    }
    #endregion

    #region overridable
    /// <summary>
    /// Clients build the item from the level service's record for the synced id; the
    /// localClientReady flag is not used here.
    /// </summary>
    protected override void SetupAsClient(bool localClientReady)
    {
      Setup(GetStateData());
    }

    protected override void SetupAsLocalClient()
    {
    }

    protected override void SetupAsServer()
    {
    }

    protected override void OnClientUpdate()
    {
    }

    protected override void OnServerUpdate()
    {
    }
    #endregion

    #region setup
    /// <summary>
    /// Copies the unique id before Setup so the synced field matches the given state. With null
    /// state the id stays unchanged and Setup only logs an error.
    /// </summary>
    public void InitItem(ItemStateData itemStateData)
    {
      if (itemStateData != null)
      {
        _uniqueId = itemStateData.UniqueId;
      }

      Setup(itemStateData);
    }

    /// <summary>
    /// Stops with an error when state or the config source is missing, leaving earlier state and
    /// config untouched. Otherwise it stores the state, looks up config by item id, and reapplies
    /// the saved rotation while keeping the current position.
    /// </summary>
    protected virtual void Setup(ItemStateData itemStateData)
    {
      if (itemStateData == null)
      {
        Debug.LogError("BaseItem -- No State Data available");
        return;
      }

      if (_config == null)
      {
        Debug.LogError("BaseItem -- Unable to access GCS");
        return;
      }

      _itemStateData = itemStateData;
      _configData = _config.GetItem(_itemStateData.ItemId);

      SetPositionAndRotation(transform.position, _itemStateData.Rotation);
    }

    protected void SetPositionAndRotation(Vector3 position, CardinalRotationIdentifier rotation)
    {
      transform.position = position;
      // Rotation is a whole number of quarter turns about the vertical axis: enum value 2 gives
      // 180 degrees of yaw.
      transform.rotation = Quaternion.Euler(Vector3.up * 90f * (int)rotation);
    }

    protected virtual ItemStateData GetStateData()
    {
      // With no level service this returns null, which makes Setup log and stop early.
      if (_levelInstanceService != null)
      {
        Debug.LogFormat("BaseItem -- Getting State Data for Client with UID {0}", _uniqueId);
        return _levelInstanceService.GetItem(_uniqueId, false);
      }

      Debug.LogError("BaseItem -- Unable to Access LIS");
      return null;
    }
    #endregion

    #region operation
    #region IRequireServerOperation
    public void Interact(PermissionsType permissions)
    {
    }
    #endregion


    #region update
    /// <summary>
    /// Tiles arrive as parallel x and y arrays to pass through the RPC; index i of each array forms
    /// one occupied tile.
    /// </summary>
    public void UpdateItem(int xCoord, int yCoord, int[] xCoords, int[] yCoords, Vector3 position, int rotation)
    {
      if (!isServer)
      {
        Debug.LogError("BaseItem -- UpdateItem called on Client");
        return;
      }

      // The RPC updates the clients, and the direct call applies the same change on the server
      // itself.
      RpcUpdateItem(xCoord, yCoord, xCoords, yCoords, position, rotation);
      HandleUpdateItem(xCoord, yCoord, xCoords, yCoords, position, rotation);
    }

    [ClientRpc]
    private void RpcUpdateItem(int xCoord, int yCoord, int[] xCoords, int[] yCoords, Vector3 position, int rotation)
    {
      HandleUpdateItem(xCoord, yCoord, xCoords, yCoords, position, rotation);
    }

    /// <summary>
    /// Rebuilds the occupied tiles from scratch instead of appending. Example: xCoords {4,5} and
    /// yCoords {7,7} give tiles (4,7) and (5,7). The transform moves even when no state data is
    /// set.
    /// </summary>
    protected void HandleUpdateItem(int xCoord, int yCoord, int[] xCoords, int[] yCoords, Vector3 position, int rotation)
    {
      if (_itemStateData != null)
      {
        _itemStateData.Rotation = (CardinalRotationIdentifier)rotation;
        _itemStateData.TileCoordinate = new SerializableVector2i(xCoord, yCoord);
        List<SerializableVector2i> occupiedTiles = new List<SerializableVector2i>();
        for (int i = 0; i < xCoords.Length; i++)
        {
          occupiedTiles.Add(new SerializableVector2i(xCoords[i], yCoords[i]));
        }
        _itemStateData.OccupiedTiles = occupiedTiles;
      }

      SetPositionAndRotation(position, (CardinalRotationIdentifier)rotation);
    }
    #endregion

    #region interact
    /// <summary>
    /// Runs only on the client owning the given connection, so feedback and panels appear for the
    /// interacting player alone. Permissions travel as an int and are cast back.
    /// </summary>
    [TargetRpc]
    private void TargetHandleInteract(NetworkConnection connection, int permissions)
    {
      HandleTargetHandleInteract((PermissionsType)permissions);
    }

    protected virtual void HandleTargetHandleInteract(PermissionsType permissions)
    {
      if (_animator != null)
      {
        _animator.SetTrigger("Interact");
      }

      if (_audioHandler != null)
      {
        _audioHandler.PlayInteractAction();
      }
    }

    /// <summary>
    /// Subclasses narrow who may interact through InteractingAllowed; when it returns false nothing
    /// is sent.
    /// </summary>
    public virtual void Interact(PermissionsType permissions, NetworkIdentity sender)
    {
      if (InteractingAllowed(permissions))
      {
        TargetHandleInteract(sender.connectionToClient, (int)permissions);
      }
    }
    #endregion

    public void EndInteraction() { }

    public void EndInteraction(NetworkIdentity sender) { }

    public Vector3 GetInteractionPoint()
    {
      return transform.position;
    }

    public Vector3 GetPanningPoint()
    {
      return transform.position;
    }

    protected virtual bool InteractingAllowed(PermissionsType permissions)
    {
      return true;
    }
    #endregion

    #region IDragAndDroppable
    /// <summary>
    /// Repositioning opens only if it is allowed, the level service exists and the current instance
    /// is a home instance. With missing state data it logs, naming the config item id when known,
    /// and stops. Otherwise it opens the item info panel and hands it this object and its unique
    /// id.
    /// </summary>
    public virtual void BeginDragAndDrop(DragAndDropInput input)
    {
      if (_allowRepositioning && _levelInstanceService != null && _levelInstanceService.CurrentInstanceType == Services.Client.InstanceType.HOME)
      {
        if (this.ItemStateData == null)
        {
          if (ConfigData != null)
          {
            Debug.LogError("Null State data when attempting to reposition an item: " + ConfigData.ItemId);
          }
          else
          {
            Debug.LogError("Null State and Config data when trying to reposition an item.");
          }
          return;
        }

        if (_panelManager != null)
        {
          //show reposition panel
          UI.ItemInfoPanel repositionPanel = _panelManager.ShowInfoPanel(PanelViewIdentifier.ITEM_INFO, ItemStateData.ItemId, true, false) as UI.ItemInfoPanel;
          if (repositionPanel != null)
          {
            repositionPanel.SetupObject(this);
            repositionPanel.SetUniqueId(ItemStateData.UniqueId);
          }
          else
          {
            Debug.LogError("Null Building Reposition Panel");
          }
        }
      }
    }

    public virtual void UpdateDragAndDrop(DragAndDropInput input) { }

    public virtual void EndDragAndDrop(DragAndDropInput input) { }
    #endregion
  }
}
