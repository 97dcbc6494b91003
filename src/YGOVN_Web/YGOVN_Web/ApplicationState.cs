using InterfaceService.Services;
using Microsoft.AspNetCore.Components;

namespace YGOVN_Web
{
    // Hands on to the framework's PersistentComponentState: what is persisted while prerendering
    // is taken by the interactive page.
    public class ApplicationState : IPersistentComponentState
    {
        private readonly PersistentComponentState _state;

        public ApplicationState(PersistentComponentState state)
        {
            _state = state;
        }

        public PersistingComponentStateSubscription RegisterOnPersisting(Func<Task> callback) => _state.RegisterOnPersisting(callback);

        public bool TryTakeFromJson<T>(string key, out T instance) => _state.TryTakeFromJson(key, out instance);

        public void PersistAsJson<T>(string key, T instance) => _state.PersistAsJson(key, instance);
    }
}
