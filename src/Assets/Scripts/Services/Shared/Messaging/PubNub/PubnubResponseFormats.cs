using Pathfinding.Serialization.JsonFx;
using UnityEngine;

/// <summary>
/// It is a struct class that contains constant values related to PubNub call back results response formats.
/// </summary>
public struct PubnubResponseFormats {
    /// <summary>
    /// Values are zero-based element positions in each callback result, so renumbering or inserting
    /// a member changes which element callers read.
    /// </summary>
    public enum Connection {
        STATUS_CODE = 0,
        MESSAGE = 1,
        CHANNEL_NAME = 2,
    }

    public enum GlobalHereNow {
        STATUS_CODE = 0,
        MESSAGE = 1,
        PAYLOAD = 2,
    }


    public enum HereNow {
        PAYLOAD = 0,
        CHANNEL_NAME = 1,
    }


    public enum History {
        PAYLOAD = 0,
        START_TIMESTAMP = 1,
        END_TIMESTAMP = 2,
        CHANNEL_NAME = 3,
    }


    public enum Publish {
        STATUS_CODE = 0,
        MESSAGE = 1,
        FULL_TIMESTAMP = 2,
        CHANNEL_NAME = 3,
    }


    public enum Standard {
        PAYLOAD = 0,
        FULL_TIMESTAMP = 1,
        CHANNEL_NAME = 2,
    }
}
