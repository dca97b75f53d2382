// Stand-in for the game's API (TaleWorlds.CampaignSystem): campaign behaviours and events, only the members the mod calls.
using System;
using System.Collections.Generic;
using TaleWorlds.Core;

namespace TaleWorlds.CampaignSystem
{
    public interface IDataStore
    {
    }

    public abstract class CampaignBehaviorBase
    {
        public abstract void RegisterEvents();

        public abstract void SyncData(IDataStore dataStore);
    }

    public class CampaignGameStarter : IGameStarter
    {
        public readonly List<CampaignBehaviorBase> Behaviors = new List<CampaignBehaviorBase>();

        public void AddBehavior(CampaignBehaviorBase campaignBehavior) => Behaviors.Add(campaignBehavior);
    }

    public class MbEvent<T>
    {
        private readonly List<Action<T>> _listeners = new List<Action<T>>();

        /// <summary>
        /// The owner is dropped in this stub, while the game keeps it so listeners can be cleared
        /// per owner.
        /// </summary>
        public void AddNonSerializedListener(object owner, Action<T> action) => _listeners.Add(action);

        public void Invoke(T t) => _listeners.ForEach(listener => listener(t));
    }

    public static class CampaignEvents
    {
        // Set anew by each campaign; null while none runs.
        public static MbEvent<IMission> OnMissionStartedEvent { get; internal set; }
    }
}
