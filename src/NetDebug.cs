/*
 * Accepts log messages and discards them, since Log's body is empty.
 */
using UnityEngine;


public static class NetDebug
{

    public static void Log(string message)
    {
    }
}
