/*
 * Shows chat balloons for messages that other characters send, and hides each one after a set
 * number of seconds. Init clears the lookup state and subscribes to the contest chat event, and
 * Fini unsubscribes. ShowChat writes the text into the slot mapped to the character, activates the
 * slot and records when it should hide. A coroutine polls every 0.3 seconds, deactivates slots
 * whose time has passed, and exits once none are pending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ContestChatDisplayContext : MonoBehaviour {

    /// <summary>
    /// Seconds a balloon stays visible, read from the contest definition in Awake.
    /// </summary>
    private float CHAT_SHOW_SECS;

    /// <summary>
    /// True while the hide coroutine runs, so ShowChat never starts a second polling loop.
    /// </summary>
    private bool isHideManagerActive;

    private List<Transform> positions = new List<Transform>();

    private Dictionary<string, int> characterIdIndexMap = new Dictionary<string, int>();

    /// <summary>
    /// Hide time per shown slot; showing the same slot again overwrites its entry and so extends
    /// its lifetime.
    /// </summary>
    private Dictionary<GameObject, DateTime> chatHideMap = new Dictionary<GameObject, DateTime>();

    /// <summary>
    /// Expired slots are gathered here first because chatHideMap cannot be changed while it is
    /// being enumerated.
    /// </summary>
    private List<GameObject> willBeDisabledGos = new List<GameObject>();

    private void Awake() {
        CHAT_SHOW_SECS = Def.contestDefinition.chatDisplaySecs;
    }

    public void Init() {
        isHideManagerActive = false;
        characterIdIndexMap.Clear();
        positions.Clear();

        RegisterServerListener();
    }

    public void Fini() {
        UnregisterServerListener();
    }

    private void RegisterServerListener() {
        ContestGameData.OnChatRecvEvent += OnChatRecv;
    }

    private void UnregisterServerListener() {
        ContestGameData.OnChatRecvEvent -= OnChatRecv;
    }

    /// <summary>
    /// Messages from the local character are dropped here.
    /// </summary>
    private void OnChatRecv(string characterId, string msg) {
        if (characterId == GameData.Character.id) {
            return;
        }
        ShowChat(characterId, msg);
    }

    private void AdjustSortingLayer(int order, Transform pos) {
        var canvases = pos.parent.GetComponentsInChildren<Canvas>();
        for (var i = 0; i < canvases.Length; i++) {
            canvases[i].sortingOrder = 15;
        }

        var sprites = pos.GetComponentsInChildren<SpriteRenderer>();
        for (var i = 0; i < sprites.Length; i++) {
            sprites[i].sortingOrder = 15;
        }
    }

    public void ShowChat(string characterId, string msg) {
        // A characterId missing from characterIdIndexMap throws KeyNotFoundException.
        var pos = positions[characterIdIndexMap[characterId]];
        var text = pos.Find("area-msg/baloon/text").GetComponent<Text>();
        text.text = msg;
        var go = pos.gameObject;
        go.SetActive(true);
        chatHideMap[go] = Util.SyncUtcNow + TimeSpan.FromSeconds(CHAT_SHOW_SECS);

        if (!isHideManagerActive) {
            StartCoroutine(StartHideChatManager());
        }
    }

    private IEnumerator StartHideChatManager() {
        isHideManagerActive = true;
        while (true) {
            yield return new WaitForSeconds(0.3f);
            willBeDisabledGos.Clear();
            foreach (var item in chatHideMap) {
                if (item.Value.CompareTo(Util.SyncUtcNow) < 0) {
                    var go = item.Key;
                    willBeDisabledGos.Add(go);
                }
            }
            foreach (var go in willBeDisabledGos) {
                go.SetActive(false);
                chatHideMap.Remove(go);
            }

            // Ending the loop clears the flag below, so the next ShowChat starts a fresh
            // coroutine.
            if (chatHideMap.Count < 1) {
                break;
            }
        }
        isHideManagerActive = false;
    }
}
