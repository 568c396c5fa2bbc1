/*
 * Handles a normal contest for the final election panel. Player actions (chat, decisions,
 * emotions, leaving and load completion) become TCP requests, and room player sync and reward
 * completion are passed back to the panel. The register and unregister methods set and clear the
 * pause, resume and TCP connect and reconnect callbacks. These callbacks live on a static holder
 * and a singleton that other code shares, so the calls should be paired. Waiting-time expiry and
 * player info need no handling here.
 */
using System;
using System.Collections.Generic;

public class NormalContestProcessor : IContestProcessor
{
    private ContestFinalElectionPanel panel;

    public NormalContestProcessor(ContestFinalElectionPanel panel)
    {
        this.panel = panel;
    }

    void IContestProcessor.OnChat(string msg)
    {
        new Tcp.CContestChat(msg).Send();
    }

    void IContestProcessor.OnDecisionMaking(int select)
    {
        new Tcp.CContestDecisionMaking(select).Send();
    }

    void IContestProcessor.OnEmotion(string name)
    {
        new Tcp.CContestEmotion(name).Send();
    }

    void IContestProcessor.OnGameRoomLeave()
    {
        new Tcp.CGameRoomLeave().Send();
    }

    void IContestProcessor.OnGameRoomLoadDone()
    {
        // A failed load-done request is sent to the error handler, which leaves the room
        // afterwards. Returning true reports the error as handled.
        new Tcp.CGameRoomLoadDone().Send(null, (ec, em) =>
        {
            MonoSingleton<ErrorHandler>.instance.OnError(ec, em, () =>
            {
                panel.LeaveRoom(true, false);
            });
            return true;
        });
    }

    void IContestProcessor.OnWaitingTimeReachZero()
    {
    }

    void IContestProcessor.SetPlayerInfo(List<CContestGameRoom.Member> players)
    {
    }

    void IContestProcessor.RegisterPauseResumeCallbacks()
    {
        ContestGameData.OnGameRoomPauseEvent = panel.OnGameRoomPause;
        ContestGameData.OnGameRoomResumeEvent = panel.OnGameRoomResume;

        DisconnectionHandler dc = MonoSingleton<DisconnectionHandler>.instance;
        dc.OnTcpConnectCallback = panel.OnTcpServerNewConnected;
        dc.OnTcpReconnectCallback = panel.OnTcpServerReconnected;
    }

    void IContestProcessor.UnregisterPauseResumeCallbacks()
    {
        ContestGameData.OnGameRoomPauseEvent = null;
        ContestGameData.OnGameRoomResumeEvent = null;

        DisconnectionHandler dc = MonoSingleton<DisconnectionHandler>.instance;
        dc.OnTcpConnectCallback = null;
        dc.OnTcpReconnectCallback = null;
    }

    void IContestProcessor.PlayerIconSync(List<CContestGameRoom.Member> players)
    {
        panel.OnGameRoomSyncPlayers(players);
    }

    void IContestProcessor.OnClickRewardPopupFinish()
    {
        // Closing the reward popup leaves the room; the flags differ from those used when
        // load-done fails.
        panel.LeaveRoom(true, true);
    }

    void IContestProcessor.UpdateMaxRank(int rank)
    {
        GameData.Account.contestInfo.UpdateMaxRank(rank);
    }

    DateTime IContestProcessor.GetRoomStartDtm(DateTime createdDtm)
    {
        // The room starts roomWaitingSecs after it is created. For example, with 30 waiting
        // seconds, a room created at time T starts at T + 30 s.
        return createdDtm.AddSeconds(Def.contestDefinition.roomWaitingSecs);
    }

    void IContestProcessor.SPingCheck()
    {
        panel.CheckSPingCounter();
    }
}
