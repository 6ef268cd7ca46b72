/*
 * Lists kinds of socket connection, from None at zero to Unknow.
 */
using UnityEngine;
using System.Net.Sockets;

namespace Common
{
    public enum HNSocketType{
        None=0,
        Center=1,
        Plat=2,
        Room=3,
        PCRoom=4,
        Unknow=5
    }
}
