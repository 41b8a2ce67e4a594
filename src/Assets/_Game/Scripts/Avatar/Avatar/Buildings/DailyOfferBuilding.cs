/*
 * Runs a rotating daily offer on a building. The offer index is the number of whole change
 * intervals since a configured rotation start, and the server copies that offer's item id, amount
 * and price factor into synced fields. The server shows the item models locally and through a
 * client RPC, and a starting client also shows them from the synced item id. Models are spawned
 * once per item id at the placeholders, stripped of item scripts and cached, so switching offers
 * only hides one set and shows another. Interaction opens a panel with the synced offer values.
 */
using System;
using DraroZo.Avatar.Events;
using DraroZo.Avatar.Utils;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using System.Collections.Generic;

namespace DraroZo.Avatar
{
	public class DailyOfferBuilding : BaseBuilding
	{
		public delegate void OfferChangeEventHandler(int itemId, int itemAmount, float offerFactor);

		#region Private Variables
		[SerializeField] private Transform[] _itemPlaceholders;

		[SerializeField] private Image _billboardItemIcon;

		[SyncVar] private int _soldItemId;
		[SyncVar] private int _soldItemAmount;
		[SyncVar] private float _offerFactor;
		/// <summary>
		/// Spawned models per item id. Sets from earlier offers are deactivated rather than
		/// destroyed, and they are reused when that id comes back.
		/// </summary>
		private Dictionary<int, List<GameObject>> _cachedItemObjects;

		/// <summary>
		/// Id whose models are currently shown. A value of 0 means none, which matches the itemId
		/// == 0 guard in SpawnItems.
		/// </summary>
		private int _currentItemId = 0;

		private DailyOfferConfigData _dailyOfferConfig;
		private DailyOfferTuple _currentOffer;

		/// <summary>
		/// Anchor of the rotation. Offer periods are counted in whole intervals from here.
		/// </summary>
		private DateTime _offerRotationStartTime;
		private DateTime _currentOfferStartTime;
		private DateTime _nextOfferChangeTime;
		#endregion

		#region Sync Events and Hooks
		[SyncEvent]
		public event OfferChangeEventHandler EventOfferChanged;
		#endregion

		#region Client / Server
		public override void OnStartClient()
		{
			base.OnStartClient();
			
			// Shows the models for the synced id on a client that starts after the offer was set.
			// SpawnItems returns early when the id is 0 or is already shown.
			SpawnItems(_soldItemId);
		}

		public override void OnStartServer()
		{
		}
		#endregion

		#region Overrides
		protected override void HandleAdditionalInitialization(bool isNewBuilding)
		{
			//Initialize offer
			_dailyOfferConfig = _config.DailyOfferConfig;

			if(_dailyOfferConfig == null)
			{
				// Without config the anchor is DateTime.MinValue, and SetupNextOffer returns false
				// before using it.
				_offerRotationStartTime = DateTime.MinValue;
				Debug.LogError("Unable to Setup Daily Offer Building -- No DailyOfferConfigData available");
			}
			else
			{
				if(!DateTime.TryParse(_dailyOfferConfig.DailyOfferRotationStartTime, out _offerRotationStartTime))
				{
					// An unparseable start time falls back to now, so the rotation begins at offer
					// index 0 from initialization.
					_offerRotationStartTime = DateTime.UtcNow;
				}
			}
		}

		protected override void HandleTargetHandleInteraction (PermissionsType permissions, bool showBuildingUI)
		{
			if(_panelManager == null)
			{
				return;
			}

			var panel = _panelManager.ShowPanel(PanelViewIdentifier.DAILY_OFFER_BUILDING, false) as DailyOfferBuildingPanel;

			if (panel != null)
			{
				// Passes the synced offer values, since those are the ones a client holds.
				panel.SetupBuilding(this, _soldItemId, _soldItemAmount, _offerFactor);
			} 
		}

		#endregion

		#region Methods

		private bool SetupNextOffer()
		{
			if(_dailyOfferConfig == null)
			{
				return false;
			}

			double offerTimeElapsed = DateTime.UtcNow.Subtract(_offerRotationStartTime).TotalSeconds;
			// Integer division of elapsed seconds by the interval picks the period. With an
			// interval of 86400 and 90000 seconds elapsed, the index is 1.
			int offerIndex = (int)(offerTimeElapsed / (double)_dailyOfferConfig.DailyOfferChangeInterval);

			_currentOffer = _dailyOfferConfig.GetDailyOffer(offerIndex);

			if(_currentOffer == null)
			{
				Debug.LogError("No Daily offer available");
				// Marks the building as not initialized when the config has no offer for this
				// index.
				_initialized = false;
				return false;
			}

			// Continuing the example, the offer started at rotation start plus 86400 seconds, and
			// the next change falls at plus 172800.
			_currentOfferStartTime = _offerRotationStartTime.AddSeconds(offerIndex * _dailyOfferConfig.DailyOfferChangeInterval);
			_nextOfferChangeTime = _currentOfferStartTime.AddSeconds(_dailyOfferConfig.DailyOfferChangeInterval);

			_soldItemId = _currentOffer.ItemId;
			_soldItemAmount = _currentOffer.ItemAmount;

			DailyOfferCategoryTuple category = _dailyOfferConfig.GetDailyOfferCategory(_currentOffer.OfferCategory);

			_offerFactor = category != null ? category.OfferFactor : 0.5f; //Default offer factor is set to 50% of real item price

			//Set offer spawned items for clients and server
			RpcSpawnItems(_soldItemId);
			SpawnItems(_soldItemId);

			if(EventOfferChanged != null)
			{
				EventOfferChanged(_soldItemId, _soldItemAmount, _offerFactor);
			}

			CalculateCurrentProgress();

			return true;
		}
		
		private void CalculateCurrentProgress()
		{
			bool currentOfferExists = _currentOffer != null;
			_timeElapsed = DateTime.UtcNow.Subtract(_currentOfferStartTime);
			_timeRemaining = currentOfferExists ? _nextOfferChangeTime.Subtract(DateTime.UtcNow) : new TimeSpan(0);

			// Progress is the remaining fraction of the period and falls from 1 to 0. With 21600
			// of 86400 seconds left it is 0.25. Without a current offer the remaining time is
			// zero, so progress is 0.
			_currentProgress = (float)(_timeRemaining.TotalSeconds / (_nextOfferChangeTime - _currentOfferStartTime).TotalSeconds);
		}

		#endregion

		#region RPCs
		[ClientRpc]
		private void RpcSpawnItems(int itemId)
		{
			SpawnItems(itemId);
		}
		
		private void SpawnItems(int itemId)
		{
			//Check parameters
			if(itemId == 0 || itemId == _currentItemId)
			{
				// An id of 0 means no item. Repeating the shown id would otherwise hide and
				// re-show the same set.
				return;
			}

			if(_config == null)
			{
				return;
			}

			ItemConfigData itemConfig = _config.GetItem(itemId);

			if(itemConfig == null)
			{
				return;
			}

			//Initialize cache
			if(_cachedItemObjects == null)
			{
				_cachedItemObjects = new Dictionary<int, List<GameObject>>();
			}

			//Hide current
			if(_cachedItemObjects.ContainsKey(_currentItemId))
			{
				foreach(GameObject go in _cachedItemObjects[_currentItemId])
				{
					GameObjectUtils.SetGameObjectActive(go, false);
				}
			}

			//Check billboard sprite
			UIUtils.SetSprite(_billboardItemIcon, itemConfig.IconPath);

			//Check item objects
			if(_cachedItemObjects.ContainsKey(itemId)) //Use cached items
			{
				foreach(GameObject go in _cachedItemObjects[itemId])
				{
					GameObjectUtils.SetGameObjectActive(go, true);
				}
			}
			else //Spawn items and cache them
			{
				List<GameObject> itemObjects = new List<GameObject>();
				GameObject instance = null;
				BaseItem[] baseItems = null;

				foreach(Transform placeHolder in _itemPlaceholders)
				{
					if(placeHolder == null)
					{
						continue;
					}

					//Instantiate item prefab as parent of the placeholder
					instance = GameObjectUtils.InstantiateResource(itemConfig.PrefabPath, placeHolder.position, placeHolder.rotation);
					GameObjectUtils.SetParent(instance, placeHolder, true);

					if(instance != null)
					{
						//Remove all specific scripts below it
						baseItems = instance.GetComponentsInChildren<BaseItem>();

						if(baseItems != null)
						{
							for(int i = (baseItems.Length - 1); i >= 0; i--)
							{
								Destroy(baseItems[i]);
							}
						}

						itemObjects.Add(instance);
					}
				}

				// The list is cached even when no placeholder produced an instance, so a later
				// call for the same id reuses the empty list instead of spawning again.
				_cachedItemObjects.Add(itemId, itemObjects);
			}


			// Updated only after the models are switched, so the hide step above always targets
			// the previous offer's set.
			_currentItemId = itemId;
		}
		#endregion
	}
}
