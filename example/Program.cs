// Plays the host's part, as BepInEx's chainloader and Unity's player loop do: loads the plug-in on
// its manager object, runs Start, about 20 s of Update frames, then OnDestroy as at quit.
using System;
using FollowUpMod;
using UnityEngine;

var manager = new GameObject("BepInEx_Manager");
manager.AddComponent<FollowUpModPlugin>();
manager.SendMessage("Start");
Time.unscaledDeltaTime = 1;
for (float elapsed = 0; elapsed <= 20; elapsed += Time.unscaledDeltaTime) manager.SendMessage("Update");
manager.SendMessage("OnDestroy");
Console.WriteLine("Diagnostico: " + Diag.Path);
