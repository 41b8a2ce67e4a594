/*
 * Rewrites the label every frame with the number of direct children under _childrenCountParent,
 * inserted into _labelFormat as argument {0}; nothing is written while that parent is unassigned.
 */
using System;
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using Debug = UnityEngine.Debug;

namespace DraroZo.Avatar.UI
{
    public class ChildCountLabel : MonoBehaviour
    {
        [SerializeField] private string _labelFormat;
        [SerializeField] private TextMeshProUGUI _label;
        [SerializeField] private Transform _childrenCountParent;

        private void Update()
        {
            if (_childrenCountParent != null) UIUtils.SetText(_label, String.Format(_labelFormat, _childrenCountParent.childCount));
        }
    }
}
