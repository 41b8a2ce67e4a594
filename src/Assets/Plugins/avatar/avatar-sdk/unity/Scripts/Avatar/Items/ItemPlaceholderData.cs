/*
 * Serializable record pairing an item id with a replacement prefab and a local transform that
 * defaults to no offset, no rotation and unit scale.
 */
using System;
using UnityEngine;

namespace DraroZo.Avatar {
  
  [Serializable]
  public partial class ItemPlaceholderData {
    public int ItemId;
    
    public GameObject ReplacementPrefab;
    public Vector3 LocalPosition;
    public Vector3 LocalRotation;
    public Vector3 LocalScale;

    public ItemPlaceholderData() {
      LocalPosition = Vector3.zero;
      LocalRotation = Vector3.zero;
      LocalScale = Vector3.one;
    }
  }
}
