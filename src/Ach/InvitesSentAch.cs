/*
 * Each sent invite passes 100 / numberOfFriends to ChangeProgress; with 4 friends that is 25 per
 * invite.
 */
using Events;
using UnityEngine;

namespace Ach
{
    [CreateAssetMenu(menuName = "Achievements/InvitesSentAch", fileName = "InviteSent.asset")]
    public class InvitesSentAch : BaseAch, IHandle<InviteSentMessage>
    {
        public int numberOfFriends;

        public void Handle(InviteSentMessage message)
        {
            ChangeProgress(100f / numberOfFriends);
        }
    }
}
