/*
 * Generic base for friend and party lists, holding three ugid-keyed dictionaries (incoming
 * requests, outgoing requests, members) and the events raised when they change. The public request
 * methods default to calling the local handlers directly; subclasses override them to contact a
 * server first. Each Handle method changes a dictionary only when the key is absent for an add or
 * present for a remove. Events are raised only on that change, so repeated or late notifications
 * leave state and listeners unaffected.
 */
using System;
using System.Collections.Generic;
using u;
using UI.Systems.Social.Chat;
using UI.Systems.Social.Privacy;
using UI.Systems.Social.Profile;
using EvviNex.TRoutines;

namespace UI.Systems.Social
{
    internal abstract class GroupManager<TRequestArgs, TMemberArgs>
        where TRequestArgs : IProfileDataProvider
        where TMemberArgs : IProfileDataProvider
    {
        /// <summary>
        /// In this class, each accepted or declined event is preceded by the matching removed event
        /// for the same args.
        /// </summary>
        internal Action<TRequestArgs> onIncomingRequestAdded;
        internal Action<TRequestArgs> onIncomingRequestRemoved;
        internal Action<TRequestArgs> onIncomingRequestAccepted;
        internal Action<TRequestArgs> onIncomingRequestDeclined;

        internal Action<TRequestArgs> onOutgoingRequestAdded;
        internal Action<TRequestArgs> onOutgoingRequestRemoved;
        internal Action<TRequestArgs> onOutgoingRequestAccepted;
        internal Action<TRequestArgs> onOutgoingRequestDeclined;

        internal Action<TMemberArgs> onMemberAdded;
        internal Action<TMemberArgs> onMemberRemoved;
        internal Action onMemberListsUpdated;

        /// <summary>
        /// Set by subclasses; FriendManager writes it once at the end of each status polling round.
        /// </summary>
        public int OnlineMemberCount { get; protected set; }
        public int IncomingRequestCount => _incomingMemberRequests.Count;
        public int OutgoingRequestCount => _outgoingMemberRequests.Count;

        /// <summary>
        /// Does nothing when BellaRenChat has no proxy for this ugid.
        /// </summary>
        internal static void JoinGame(int ugid)
        {
            var proxy = BellaRenChat.GetProxy(ugid);
            if (proxy != null) proxy.Triggered();
        }

        internal static void JoinInstance(ProfileData profileData)
        {
            SocialServer.JoinInstance(profileData);
        }

        /// <summary>
        /// Each dictionary is keyed by profileData.ugid, so a ugid appears at most once per
        /// dictionary.
        /// </summary>
        internal Dictionary<int, TRequestArgs> _incomingMemberRequests = new Dictionary<int, TRequestArgs>();
        internal Dictionary<int, TRequestArgs> _outgoingMemberRequests = new Dictionary<int, TRequestArgs>();
        internal Dictionary<int, TMemberArgs> _members = new Dictionary<int, TMemberArgs>();

        internal virtual void Initialize() { }
        public virtual int MemberCount => _members.Count;

        public virtual bool HasMember(int ugid)
        {
            return _members.ContainsKey(ugid);
        }

        internal virtual void SendRequest(TRequestArgs args)
        {
            HandleOutgoingRequestAdded(args);
        }

        internal virtual void CancelRequest(TRequestArgs args)
        {
            HandleOutgoingRequestRemoved(args);
        }

        internal virtual void AcceptRequest(TRequestArgs args)
        {
            HandleIncomingRequestAccepted(args);
        }

        internal virtual void DeclineRequest(TRequestArgs args)
        {
            HandleIncomingRequestDeclined(args);
        }

        private protected void HandleOutgoingRequestAdded(TRequestArgs args)
        {
            if (!_outgoingMemberRequests.ContainsKey(args.profileData.ugid))
            {
                _outgoingMemberRequests[args.profileData.ugid] = args;
                onOutgoingRequestAdded?.Invoke(args);
            }
        }

        private protected void HandleOutgoingRequestRemoved(TRequestArgs args)
        {
            if (_outgoingMemberRequests.Remove(args.profileData.ugid))
            {
                onOutgoingRequestRemoved?.Invoke(args);
            }
        }

        /// <summary>
        /// Removed is raised before Declined; neither fires if the ugid was not stored.
        /// </summary>
        private protected virtual void HandleOutgoingRequestDeclined(TRequestArgs args)
        {
            if (_outgoingMemberRequests.Remove(args.profileData.ugid))
            {
                onOutgoingRequestRemoved?.Invoke(args);
                onOutgoingRequestDeclined?.Invoke(args);
            }
        }

        private protected virtual void HandleOutgoingRequestAccepted(TRequestArgs args)
        {
            if (_outgoingMemberRequests.Remove(args.profileData.ugid))
            {
                onOutgoingRequestRemoved?.Invoke(args);
                onOutgoingRequestAccepted?.Invoke(args);
            }
        }

        private protected void HandleIncomingRequestAdded(TRequestArgs args)
        {
            // A request is dropped without any event when friend requests are disabled in settings
            // or the sender is on the block list. Since nothing is stored, a later removal for
            // that ugid does nothing.
            if (!SettingsManager.allowFriendRequests)
                return;

            if (SingleWindow<PrivacyManager>.instance.BlockListContains(args.profileData.ugid))
            {
                return;
            }

            if (!_incomingMemberRequests.ContainsKey(args.profileData.ugid))
            {
                _incomingMemberRequests[args.profileData.ugid] = args;
                onIncomingRequestAdded?.Invoke(args);
            }
        }

        private protected void HandleIncomingRequestRemoved(TRequestArgs args)
        {
            if (_incomingMemberRequests.Remove(args.profileData.ugid))
            {
                onIncomingRequestRemoved?.Invoke(args);
            }
        }

        private protected virtual void HandleIncomingRequestDeclined(TRequestArgs args)
        {
            if (_incomingMemberRequests.Remove(args.profileData.ugid))
            {
                onIncomingRequestRemoved?.Invoke(args);
                onIncomingRequestDeclined?.Invoke(args);
            }
        }

        private protected virtual void HandleIncomingRequestAccepted(TRequestArgs args)
        {
            if (_incomingMemberRequests.Remove(args.profileData.ugid))
            {
                onIncomingRequestRemoved?.Invoke(args);
                onIncomingRequestAccepted?.Invoke(args);
            }
        }

        private protected virtual void HandleMemberAdded(TMemberArgs args)
        {
            // The ContainsKey check is required because Dictionary.Add throws on a duplicate key.
            if (!_members.ContainsKey(args.profileData.ugid))
            {
                _members.Add(args.profileData.ugid, args);
                onMemberAdded?.Invoke(args);
            }
        }

        private protected virtual void HandleMemberRemoved(TMemberArgs args)
        {
            // Remove returns false for an unknown ugid, so onMemberRemoved fires only for members
            // that were stored.
            if (_members.Remove(args.profileData.ugid))
            {
                onMemberRemoved?.Invoke(args);
            }
        }
    }
}
