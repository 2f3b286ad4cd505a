// Stand-in for PlayMaker (PlayMakerFSM): a graph is scene data and is not written here; an event sent to it is
// printed, and the host does the graph's part.
using System;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
    public void SendEvent(string eventName) => Console.WriteLine("[fsm] " + name + ": " + eventName);
}
