/*
 * Detects developer machines. Each per-person property is true only inside the Unity editor when
 * the lowercased OS user name equals one fixed account name. isDeveloper is true when any of them
 * is, so outside the editor every property is false.
 */
using UnityEngine;
using System;

static class Developer
{
    static internal bool isDeveloper
    {
        get
        {
            // The checks short-circuit on the first match; their order does not change the result.
            return isEcho || isBen || isDavid || isAdamS || isZalvorio || isBrivitra || isTelroro;
        }
    }

    static internal bool isZalvorio
    {
        get
        {
            return Application.isEditor && Environment.UserName.ToLower() == "jdoe";
        }
    }

    static internal bool isBrivitra
    {
        get
        {
            return Application.isEditor && Environment.UserName.ToLower() == "rsmith";
        }
    }

    static internal bool isEcho
    {
        get
        {
            return Application.isEditor && Environment.UserName.ToLower() == "tbrown";
        }
    }

    static internal bool isTelroro
    {
        get
        {
            return Application.isEditor && Environment.UserName.ToLower() == "kim lee";
        }
    }

    static internal bool isDavid
    {
        get
        {
            return Application.isEditor && Environment.UserName.ToLower() == "pwhite";
        }
    }

    static internal bool isBen
    {
        get
        {
            return Application.isEditor && Environment.UserName.ToLower() == "lgreen";
        }
    }

    static internal bool isAdamS
    {
        get
        {
            return Application.isEditor && Environment.UserName.ToLower() == "mgray";
        }
    }
}
