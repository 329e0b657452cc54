// Stand-in for the studio framework org.ElvoMex.Core: model, events, binders, paths, state machine, settings, log.
using System;
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core.FiniteStateMachine;
using org.ElvoMex.Core.Path;
using SolreTec.Common.Device;
using UnityEngine;

namespace org.ElvoMex.Core
{
    public class Model
    {
        public static Dictionary<int, Model> Players = new Dictionary<int, Model>();
        public EventManager EventManager = new EventManager();
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void Set(string key, object value)
        {
            var changed = !values.TryGetValue(key, out var old) || !Equals(old, value);
            values[key] = value;
            if (changed) EventManager.Invoke(key, value);
        }

        public T Get<T>(string key) => (T)values[key];
        public T Get<T>(string key, T defaultValue) => values.TryGetValue(key, out var value) ? (T)value : defaultValue;
        public int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public void Inc(string key, int by = 1) => Set(key, GetInt(key, 0) + by);
        public void Dec(string key, int by = 1) => Set(key, GetInt(key, 0) - by);
        public bool ContainsKey(string key) => values.ContainsKey(key);
        public void Remove(string key) => values.Remove(key);
    }

    public class EventManager
    {
        private readonly Dictionary<string, List<Action<object[]>>> handlers = new Dictionary<string, List<Action<object[]>>>();

        public void Add(string name, Action<object[]> handler)
        {
            if (!handlers.ContainsKey(name)) handlers[name] = new List<Action<object[]>>();
            handlers[name].Add(handler);
        }

        public void Remove(string name, Action<object[]> handler) => handlers[name].Remove(handler);

        public void Invoke(string name, params object[] args)
        {
            if (!handlers.TryGetValue(name, out var list)) return;
            foreach (var handler in list.ToArray()) handler(args);
        }
    }

    public interface IBinderScope
    {
        Model Model { get; }
        int PlayerIndex { get; }
    }

    public class BinderScopeExt : MonoBehaviour, IBinderScope
    {
        public int PlayerIndex { get; set; }
        public FSM Fsm;
        private Model model;

        public Model Model
        {
            get
            {
                if (model == null) Model.Players[PlayerIndex] = model = new Model();
                return model;
            }
        }
    }

    public class Binder : MonoBehaviour
    {
        public CPath Path;
        private Model model;

        public Model Model => model ??= GetComponentInParent<IBinderScope>().Model;

        protected void AutoBind(string name, Action handler) => Model.EventManager.Add(name, args => handler());
        protected void AutoBind<T>(string name, Action<T> handler) => Model.EventManager.Add(name, args => handler((T)args[0]));

        private void Start() => BindOnStart();

        protected virtual void BindOnStart()
        {
        }

        protected virtual void Update() => Path?.Advance(Time.deltaTime);
    }

    public static class Log
    {
        public static void Info(string message) => Console.WriteLine(message);
        public static void Error(string message) => Console.WriteLine("Error: " + message);
    }
}

namespace org.ElvoMex.Core.Coroutines
{
    internal class Coroutine
    {
    }
}

namespace org.ElvoMex.Core.Settings
{
    public static class Model
    {
        public static bool GetBool(string key, bool defaultValue) => bool.TryParse(Environment.GetEnvironmentVariable(key), out var value) ? value : defaultValue;
    }
}

namespace org.ElvoMex.Core.Path
{
    public class CPath
    {
        private readonly Queue<(float Duration, Action<float> Step)> steps = new Queue<(float, Action<float>)>();
        private float elapsed;

        public static CPath Create() => new CPath();

        public CPath Action(Action action) => Add(0, t => action());

        public CPath Add(float duration, Action<float> step)
        {
            steps.Enqueue((duration, step));
            return this;
        }

        public void StopPath() => steps.Clear();

        public void Advance(float deltaTime)
        {
            elapsed += deltaTime;
            while (steps.Count > 0)
            {
                var (duration, step) = steps.Peek();
                if (elapsed < duration)
                {
                    step(elapsed / duration);
                    return;
                }
                elapsed -= duration;
                steps.Dequeue();
                step(1);
            }
            elapsed = 0;
        }
    }

    public static class EasingPath
    {
        public static CPath EasingLinear(CPath path, float duration, float from, float to, Action<float> callback) => path.Add(duration, t => callback(Mathf.Lerp(from, to, t)));
    }
}

namespace org.ElvoMex.Core.FiniteStateMachine
{
    public class FSM : IDisposable
    {
        private readonly Dictionary<string, FSMScopeState> states = new Dictionary<string, FSMScopeState>();
        private FSMScopeState current;

        public void Add(FSMScopeState state)
        {
            states[state.StateName] = state;
            state.Parent = this;
        }

        public void Start(string name) => Change(name);

        public void Change(string name)
        {
            current?.ExitState();
            current = states[name];
            current.EnterState();
        }

        public void DoUpdate(float deltaTime) => current?.DoUpdate(deltaTime);

        public void Dispose()
        {
            current?.ExitState();
            current = null;
        }
    }

    public abstract class FSMScopeState
    {
        public abstract string StateName { get; }
        public FSM Parent;
        public int PlayerIndex;
        private readonly IBinderScope scope;
        private readonly List<Action> enters = new List<Action>();
        private readonly List<(Action Action, float Delay)> ones = new List<(Action, float)>();
        private readonly List<(string Name, Action<object[]> Handler)> bindings = new List<(string, Action<object[]>)>();
        private float time;

        protected FSMScopeState(int playerIndex, IBinderScope scope)
        {
            PlayerIndex = playerIndex;
            this.scope = scope;
            Bind<ECustomInputCode, EButtonMode>("OnPlayerInputEvent", (input, mode) =>
            {
                if (input == ECustomInputCode.DoubleButton && mode == EButtonMode.Up && CanLeaveToLobbyOnStart) Parent.Change("ToLobby");
            });
        }

        public Model Model => scope.Model;

        protected virtual bool CanLeaveToLobbyOnStart => true;

        protected void AddEnter(Action action) => enters.Add(action);
        protected void AddOne(Action action, float delay) => ones.Add((action, delay));
        protected void Bind<T1, T2>(string name, Action<T1, T2> handler) => bindings.Add((name, args => handler((T1)args[0], (T2)args[1])));

        internal void EnterState()
        {
            time = 0;
            foreach (var (name, handler) in bindings) Model.EventManager.Add(name, handler);
            foreach (var enter in enters) enter();
        }

        internal void ExitState()
        {
            foreach (var (name, handler) in bindings) Model.EventManager.Remove(name, handler);
        }

        internal void DoUpdate(float deltaTime)
        {
            var before = time;
            time += deltaTime;
            foreach (var one in ones.Where(o => o.Delay > before && o.Delay <= time)) one.Action();
        }

        protected void OnServerRequestError(Exception e)
        {
            Log.Error(e.Message);
            Parent.Change("OnError");
        }

        protected void GameDisabledToLobby() => Parent.Change("ToLobby");
    }
}
