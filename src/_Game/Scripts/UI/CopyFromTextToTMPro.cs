/*
 * Copies a legacy UI Text's string into a TextMeshPro label every frame, in edit mode as well, and
 * does nothing while the source is unassigned.
 */
using DraroZo.Avatar.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraroZo.Avatar
{
    [ExecuteInEditMode]
    public class CopyFromTextToTMPro : MonoBehaviour
    {
        [SerializeField] Text _modifiableText = null;
        [SerializeField] TextMeshProUGUI _actualText = null;

        void Update()
        {
            if (_modifiableText != null)
            {
                UIUtils.SetText(_actualText, _modifiableText.text);
            }
        }
    }
}
