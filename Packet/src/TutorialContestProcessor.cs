/*
 * Runs a contest's round flow for a tutorial: it reacts to the panel's state and timer events,
 * decides NPC choices so each match outcome is steered, and reports the results to the
 * ContestGameData singleton. SetPlayerInfo must run first, since it fills the players list and the
 * winningPlayers queue that the round logic reads. winningPlayers works as a bracket queue: its
 * first two entries are the current match, the match winner moves to the back and the loser goes
 * to losePlayers. OnGameRoomLoadDone advances by contest state, and OnWaitingTimeReachZero settles
 * each decision phase.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// 튜토리얼 컨테스트 프로세서
public class TutorialContestProcessor : IContestProcessor {

    // 팔콘 최종 게임 패널
    private ContestFinalElectionPanel panel;
    // 플레이어 목록
    private List<CContestGameRoom.Member> players = new List<CContestGameRoom.Member>();
    // 승자 플레이어 목록
    private List<CContestGameRoom.Member> winningPlayers = new List<CContestGameRoom.Member>();
    // 패자 플레이어 목록
    private List<CContestGameRoom.Member> losePlayers = new List<CContestGameRoom.Member>();

    public TutorialContestProcessor(ContestFinalElectionPanel panel) {
        this.panel = panel;
    }

    // 패널의 OnChat 핸들러
    void IContestProcessor.OnChat(string msg) {

    }

    // 패널의 OnDecisionMaking 핸들러
    void IContestProcessor.OnDecisionMaking(int select) {
        // Only non-NPC members take the selection from the panel; NPC choices are set in NextRound
        // and OnWaitingTimeReachZero.
        foreach(CContestGameRoom.Member member in players) {
            if(!member.isNPC) {
                member.choice = select;
            }
        }
    }

    // 패널의 OnEmotion 핸들러
    void IContestProcessor.OnEmotion(string name) {

    }

    // 패널의 OnGameRoomLeave 핸들러
    void IContestProcessor.OnGameRoomLeave() {

    }

    // 패널의 OnGameRoomLoadDone 핸들러
    void IContestProcessor.OnGameRoomLoadDone() {
        // Each load-done event advances one step: AvatarLoading shows the first round, while
        // AvatarLoadingDone and IngameDecisionMakingResult both start the next round; any state
        // not listed throws.
        var state = panel.gameRoom.contestState;
        switch(state) {
            case CContestGameRoom.ContestState.Waiting: {
                break;
            }

            case CContestGameRoom.ContestState.AvatarLoading: {
                ShowFirstRoundTournamentInfo();
                break;
            }

            case CContestGameRoom.ContestState.AvatarLoadingDone: {
                NextRound();
                break;
            }

            case CContestGameRoom.ContestState.IngameAvatarCutScene: {
                // The decision-making deadline is the synced UTC now plus
                // finalElectionDecisionMakingSecs.
                Singleton<ContestGameData>.instance.OnStartDecisionMaking(Util.SyncUtcNow.AddSeconds((double)Def.contestDefinition.finalElectionDecisionMakingSecs));
                break;
            }

            case CContestGameRoom.ContestState.IngameDecisionMakingResult: {
                NextRound();
                break;
            }

            default:
                throw new Exception("undefined state! " + state);
        }
    }

    // 최초 라운드 토너먼트 정보를 표시함
    private void ShowFirstRoundTournamentInfo() {
        // Once this state is set, the next OnGameRoomLoadDone that sees it calls NextRound.
        panel.gameRoom.contestState = CContestGameRoom.ContestState.AvatarLoadingDone;
        Singleton<ContestGameData>.instance.OnGameRoomShowFirstRoundInfo();
    }

    // 다음 라운드 진행
    private void NextRound() {
        // The last round is reached when currentRound equals finalUserCnt - 1; for example, with
        // finalUserCnt 8, round 7 ends the stage instead of playing another match.
        if(panel.currentRound == Def.contestDefinition.finalUserCnt - 1) {
            
            Dictionary<string, int> playerRank = new Dictionary<string, int>();
            // The account is always ranked first, and the sequence lists it, then the losers from
            // the most recently eliminated back to the first.
            playerRank[GameData.Account.id] = 1;

            List<string> sequence = new List<string>();
            sequence.Add(GameData.Account.id);
            for(int i = 0; i < losePlayers.Count; ++i) {
                sequence.Add(losePlayers[losePlayers.Count - 1 - i].ownerId);
            }
            
            Singleton<ContestGameData>.instance.EndStage(sequence, playerRank);

        } else {

            Dictionary<string, int> choices = new Dictionary<string, int>();

            int winningChoice = -1;
            // If the account is in the current match (the first two queue entries), winningChoice
            // is its queue index, which is the choice that moves that entry back into the queue in
            // OnWaitingTimeReachZero.
            if(winningPlayers[0].ownerId == GameData.Account.id) {
                winningChoice = 0; // AI 승자 패자 다 정함
            } else if (winningPlayers[1].ownerId == GameData.Account.id) {
                winningChoice = 1; // AI 승자 패자 다 정함
            }

            // 자유 선택지
            if(winningChoice == -1) {
                foreach(CContestGameRoom.Member member in players) {
                    if(member.isNPC == false) {
                        continue;
                    }

                    // The int overload of Random.Range excludes its upper bound, so each NPC picks
                    // 0 or 1.
                    member.choice = UnityEngine.Random.Range(0, 2);
                    choices[member.ownerId] = member.choice;
                }
            }
            // 제한된 선택지
            else {
                // 승자 결정
                for(int i = 0; i < 6; ++i) {
                    // The last six list members that are NPCs get winningChoice; the list needs at
                    // least six members for this index to stay in range.
                    CContestGameRoom.Member member = players[players.Count - 1 - i];
                    if(member.isNPC == false) {
                        continue;
                    }

                    member.choice = winningChoice;
                    choices[member.ownerId] = member.choice;
                }

                // 패자 결정
                for(int i = 0; i < 3; ++i) {
                    // The first three members get the opposite choice, so winningChoice 1 gives
                    // them 0; choices holds only the members assigned in these loops.
                    CContestGameRoom.Member member = players[i];
                    
                    member.choice = 1 - winningChoice;
                    choices[member.ownerId] = member.choice;
                }
            }

            Singleton<ContestGameData>.instance.NextRound(choices);
        }
    }

    // 패널의 OnWaitingTimeReachZero 핸들러
    void IContestProcessor.OnWaitingTimeReachZero() {
        // Waiting인 경우
        if((int)panel.gameRoom.contestState == (int)CContestGameRoom.ContestState.Waiting) {
            // In Waiting, only the panel callback runs, and only when it is set.
            ExtensionMethods.CallIfNotNull(panel.onWaitingTimeDone);
        }
        // IngameDecisionMaking인 경우
        else if(panel.gameRoom.contestState == CContestGameRoom.ContestState.IngameDecisionMaking) {
            // 0번을 선택한 인원 수
            int maxChooseCnt = 0;

            // 1번을 선택한 인원 수
            int minChooseCnt = 0;

            // 유저의 선택
            int playerChoice = 0;

            // Any choice other than 0 is counted on the 1 side, and playerChoice ends as the
            // choice of the last non-NPC member in the list.
            foreach(CContestGameRoom.Member member in players) {
                if(member.choice == 0) {
                    maxChooseCnt += 1;
                } else {
                    minChooseCnt += 1;
                }

                if(!member.isNPC) {
                    playerChoice = member.choice;
                }
            }

            const int maxDestChooseCnt = 7;

            // 유저가 현재 대결 중이 아닐 경우
            if(winningPlayers[0].ownerId != GameData.Account.id && winningPlayers[1].ownerId != GameData.Account.id) {
                
                // The target size for the account's side is 5, 6 or 7, because the int
                // Random.Range excludes its upper bound.
                int destSameChoiceChooseCnt = UnityEngine.Random.Range(maxDestChooseCnt-2, maxDestChooseCnt+1);
                
                // 유저가 열세인 경우
                int diff = 0;
                // diff is positive only when the account's side is smaller; for example, counts of
                // 4 for 0 and 6 for 1, with the account on 0 and a target of 6, give diff 2.
                if(playerChoice == 0 && maxChooseCnt < minChooseCnt) {
                    diff = destSameChoiceChooseCnt - maxChooseCnt;
                } else if (playerChoice == 1 && minChooseCnt < maxChooseCnt) {
                    diff = destSameChoiceChooseCnt - minChooseCnt;
                }

                // Members are flipped from the start of the list, skipping those that already
                // match, until diff is used up; in the example, two 1-choices become 0, giving 6
                // to 4.
                for(int i = 0; i < players.Count; ++i) {
                    if(diff <= 0) {
                        break;
                    }

                    if(players[i].choice != playerChoice) {
                        players[i].choice = playerChoice;
                        diff -= 1;
                    }
                }
            }

            // Counts are redone after the flips, and this time choices holds every member.
            Dictionary<string, int> choices = new Dictionary<string, int>();  
            maxChooseCnt = 0;
            minChooseCnt = 0;

            foreach(CContestGameRoom.Member member in players) {
                choices[member.ownerId] = member.choice;

                if(member.choice == 0) {
                    maxChooseCnt += 1;
                } else {
                    minChooseCnt += 1;
                }
            }

            // A tie goes to choice 1.
            int winningChoice = (maxChooseCnt > minChooseCnt) ? 0 : 1;

            // 승자 패자 정하기
            for(int i = 0; i < 2; ++i) {
                // Taking the head twice pops the current match: the entry whose index equals
                // winningChoice goes to the back of the queue and the other goes to losePlayers,
                // so [A,B,C,D] with winningChoice 1 gives [C,D,B] and loses A.
                var first = winningPlayers[0];
                winningPlayers.RemoveAt(0);

                if(i == winningChoice) {
                    winningPlayers.Add(first);
                } else {
                    losePlayers.Add(first);
                }
            }

            // winners names the next match, the first two in the queue; when only one entry
            // remains, it pairs that entry with the member just eliminated, so [A,B] with choice 0
            // reports [A,B] again.
            List<string> winners = new List<string>();
            for(int i = 0; i < 2; ++i) {
                // 승자가 1명 남았을 경우
                if(i == 1 && winningPlayers.Count == 1) {
                    winners.Add(losePlayers[losePlayers.Count - 1].ownerId);
                }
                // 승자가 2명 남았을 경우 
                else {
                    winners.Add(winningPlayers[i].ownerId);
                }
            }

            Singleton<ContestGameData>.instance.OnDecisionMakingResult(choices, winners);

        }
    }

    // 패널의 SetPlayerInfo 핸들러
    void IContestProcessor.SetPlayerInfo(List<CContestGameRoom.Member> players) {
        // All three lists are rebuilt, so the count check below always passes; every member goes
        // into players, and only non-bot members join the match queue, in list order.
        this.players.Clear();
        this.losePlayers.Clear();
        this.winningPlayers.Clear();
        if(this.players.Count < 1) {
            foreach(CContestGameRoom.Member member in players) {
                this.players.Add(member);
                if(!member.isBot) {
                    this.winningPlayers.Add(member);
                }
            }

        }
    }

    // 패널의 RegisterPauseResumeCallbacks 핸들러
    void IContestProcessor.RegisterPauseResumeCallbacks() {

    }

    // 패널의 UnregisterPauseResumeCallbacks 핸들러
    void IContestProcessor.UnregisterPauseResumeCallbacks() {

    }

    // 패널의 PlayerIconSync 핸들러
    void IContestProcessor.PlayerIconSync(List<CContestGameRoom.Member> players) {
        // The panel receives the full list, but icons are loaded only for non-NPC members.
        panel.players = players;

        foreach(CContestGameRoom.Member member in players) {
            if(member.isNPC) {
                continue;
            }

            panel.LoadPlayerIcon(member, false);
        }
    }

    // 패널의 OnClickRewardPopupFinish 핸들러
    void IContestProcessor.OnClickRewardPopupFinish() {
        // onDimmerEnabled is run from the callback passed as Show's second argument, and only when
        // it is set.
        panel._dimmer.Show(null, () => {
            ExtensionMethods.CallIfNotNull(panel.onDimmerEnabled);
        });
    }

    // 패널의 UpdateMaxRank 핸들러
    void IContestProcessor.UpdateMaxRank(int rank) {

    }

    // 패널의 GetRoomStartDtm 핸들러
    DateTime IContestProcessor.GetRoomStartDtm(DateTime createdDtm) {
        // The room start is fixed at eight seconds after creation.
        return createdDtm.AddSeconds(8);
    }

    // 핑 체크
    void IContestProcessor.SPingCheck() {

    }
}
