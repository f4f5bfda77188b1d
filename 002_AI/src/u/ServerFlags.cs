/*
 * Packs a server endpoint into the low four bits and a request verb into the next four, so a
 * single flags value names both the endpoint and the verb. Because game and POST are both 0, a
 * value of none also reads as game with POST.
 */
using Daldatec;
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace u
{
    [Flags] public enum ServerFlags
    {
        none = 0,
        EndPointMask = 0x0F,
        game = 0,
        auth = 1,
        gameV1 = 2,
        email = 3,
        admin = 4,
        inventory = 5,
        marketplace = 6,
        player = 7,
        progression = 8,
        social = 9,
        
        VerbShift = 4,
        /// <summary>
        /// VerbMask is 0xF0. For example, auth | GET is 1 | 0x10 = 0x11; masking with EndPointMask
        /// gives back 1, and masking with VerbMask then shifting right by 4 gives 1, which is
        /// RequestType.GET.
        /// </summary>
        VerbMask = 0xF << VerbShift,
        POST = (int)RequestType.POST << VerbShift,
        GET = (int)RequestType.GET << VerbShift,
        DELETE = (int)RequestType.DELETE << VerbShift,
        PURGE = (int)RequestType.PURGE << VerbShift,
        HEAD = 4 << VerbShift,
    }
}
