/*
 * Purchase outcomes: successful, failed, deferred or error, numbered 0 to 3.
 */
using UnityEngine;

namespace DraroZo.Services.Client
{
    //--- Purchase info handoff ---
    public enum PurchaseResult
    {
        SUCCESSFUL,
        FAILED,
        DEFERRED,
        ERROR
    }
}
