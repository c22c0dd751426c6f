/*
 * Defines body-part and purchase-state enums, plus a struct pairing a powerup name with a
 * timestamp.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using Parse;

public enum BodyPartEnum
{
    HEAD,
    BODY,
    LEGS,
    ARMS
}

public enum BuyStatus
{
    LOCKED,
    UNLOCKED,
    EQUIPPED,
    VOID
}

public struct PowerupUse
{
    public string PowerUp;
    public float TimeStamp;
}
