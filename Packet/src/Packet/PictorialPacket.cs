/*
 * Request and response packets for pictorials: listing pictorials, fetching an owner's
 * representative one, banning and unbanning, uploading a JPG and choosing the representative
 * index. Each class puts its constructor arguments into a nested SendData given to the base
 * constructor, and handles the server reply in OnResponse. The my-list and set-represent replies
 * both replace GameData.Account.pictorialInfo with the server copy. The upload reply updates the
 * ticket count and a per-day upload counter kept in UserPrefs for analytics. The other handlers
 * leave game state unchanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Packet
{
    /// <summary>
    /// Requests URLs for a caller-supplied list of appraised pictorials; OnResponse writes nothing,
    /// so pictorialUrls stays on the reply object.
    /// </summary>
    public class PictorialListGet : Packet<PictorialListGet.SendData, PictorialListGet.ReceiveData>
    {
        public PictorialListGet(List<CPictorialAppraisal.AppraisedPictorialInfo> appraisedPictorialInfos) : base(association: false, sendData: new SendData
        {
            appraisedPictorialInfos = appraisedPictorialInfos
        }, encrypt: false)
        {
        }

        protected override void OnResponse(ReceiveData data)
        {
        }

        public class SendData : SendDataBase
        {
            public List<CPictorialAppraisal.AppraisedPictorialInfo> appraisedPictorialInfos;
        }

        public class ReceiveData : ReceiveDataBase
        {
            public List<PictorialUrlInfo> pictorialUrls;
        }
    }

    public class PictorialMyListGet : Packet<PictorialMyListGet.SendData, PictorialMyListGet.ReceiveData>
    {
        public PictorialMyListGet() : base(association: false, sendData: new SendData(), encrypt: false)
        {
        }

        protected override void OnResponse(ReceiveData data)
        {
            // Replaces the whole account pictorial record. The pictorialUrls and reportCnts maps
            // in the same reply are not written to GameData.
            GameData.Account.pictorialInfo = data.pictorialInfo;
        }

        public class SendData : SendDataBase
        {
        }

        public class ReceiveData : ReceiveDataBase
        {
            public PictorialInfo pictorialInfo;
            public Dictionary<int, string> pictorialUrls;  // index => url
            public Dictionary<int, int> reportCnts;  // index => cnt
        }
    }

    /// <summary>
    /// Fetches the representative pictorial of the account given by ownerId; nothing is stored when
    /// the reply arrives.
    /// </summary>
    public class PictorialRepresentGet : Packet<PictorialRepresentGet.SendData, PictorialRepresentGet.ReceiveData>
    {
        public PictorialRepresentGet(string ownerId) : base(
            association: false,
            sendData: new SendData { ownerId = ownerId }, encrypt: false)
        {
        }

        protected override void OnResponse(ReceiveData data)
        {
        }

        public class SendData : SendDataBase
        {
            public string ownerId;
        }

        public class ReceiveData : ReceiveDataBase
        {
            public PictorialUrlInfo pictorialInfo;
        }
    }

    /// <summary>
    /// Asks the server to ban the pictorial at index on the account targetAccountId; the reply
    /// carries no fields.
    /// </summary>
    public class PictorialRequestBan : Packet<PictorialRequestBan.SendData, PictorialRequestBan.ReceiveData>
    {
        public PictorialRequestBan(string targetAccountId, int index) : base(
            association: false,
            sendData: new SendData { targetAccountId = targetAccountId, index = index }, encrypt: false)
        {
        }

        protected override void OnResponse(ReceiveData data)
        {
        }

        public class SendData : SendDataBase
        {
            public string targetAccountId;
            public int index;
        }

        public class ReceiveData : ReceiveDataBase
        {
        }
    }

    /// <summary>
    /// Unban sends only an index, with no account id, unlike the ban request.
    /// </summary>
    public class PictorialRequestUnban : Packet<PictorialRequestUnban.SendData, PictorialRequestUnban.ReceiveData>
    {
        public PictorialRequestUnban(int index) : base(
            association: false,
            sendData: new SendData { index = index }, encrypt: false)
        {
        }

        protected override void OnResponse(ReceiveData data)
        {
        }

        public class SendData : SendDataBase
        {
            public int index;
        }

        public class ReceiveData : ReceiveDataBase
        {

        }
    }

    public class PictorialSend : Packet<PictorialSend.SendData, PictorialSend.ReceiveData>
    {
        /// <summary>
        /// gender is read from GameData.Character when the packet is built, so it is the character
        /// current at construction that gets sent.
        /// </summary>
        public PictorialSend(int index, string encodedJPG, int brandNewItemCnt) : base(
            association: false,
            sendData: new SendData
            {
                index = index,
                gender = GameData.Character.gender,
                encodedJPG = encodedJPG,
                brandNewItemCnt = brandNewItemCnt
            }, encrypt: false)
        {
        }

        protected override void OnResponse(ReceiveData data)
        {
            // The server's remaining ticket count overwrites the local value; nothing is
            // decremented locally.
            GameData.Account.ptTicket = data.ptTicket;

            // Uploads are counted per day of month under keys ptsc1..ptsc31; a missing key reads
            // as 0.
            int countToday = UserPrefs.GetInt("ptsc" + DateTime.Now.Day, 0);
            // A zero count means no upload has been recorded for today's day number, so every day
            // key is wiped to drop counts left from other days. Example: on day 5 with no ptsc5
            // stored, ptsc1..ptsc31 are deleted, analytics gets 1 and ptsc5 becomes 1; a second
            // upload that day reads 1, reports 2 and stores 2.
            if (countToday == 0)
            {
                for (int i = 1; i <= 31; ++i)
                {
                    UserPrefs.DeleteKey("ptsc" + i);
                }
            }

            // Pre-increment makes the reported value include this upload, and the same value is
            // stored below.
            PhoneInterface.analyzerProvider.Pictorial(GA.PictorialAction.TakeShoot, ++countToday);

            UserPrefs.SetInt("ptsc" + DateTime.Now.Day, countToday);
        }

        public class SendData : SendDataBase
        {
            public int index;
            public Gender gender;
            public string encodedJPG;
            public int brandNewItemCnt;
        }

        public class ReceiveData : ReceiveDataBase
        {
            public int ptTicket;
            public List<CReward> rewards;
            public string ptUrl;
        }
    }

    /// <summary>
    /// Sets which pictorial index is the representative one and replaces the local pictorialInfo
    /// with the server's result.
    /// </summary>
    public class PictorialSetRepresent : Packet<PictorialSetRepresent.SendData, PictorialSetRepresent.ReceiveData>
    {
        public PictorialSetRepresent(int index) : base(
            association: false,
            sendData: new SendData { index = index }, encrypt: false)
        {
        }

        protected override void OnResponse(ReceiveData data)
        {
            GameData.Account.pictorialInfo = data.pictorialInfo;
        }

        public class SendData : SendDataBase
        {
            public int index;
        }

        public class ReceiveData : ReceiveDataBase
        {
            public PictorialInfo pictorialInfo;
        }
    }
}
