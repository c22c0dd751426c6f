// Plain stand-in for the Unity engine: MonoBehaviour, its messages and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class MonoBehaviour : Behaviour {
		[NonCopied] internal bool awoken, started;
		[NonCopied] internal List<Coroutine> coroutines = new List<Coroutine> ();

		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo> ();

		internal static MethodInfo Method (Type type, string name) {
			var key = (type, name);
			MethodInfo m;
			if (methods.TryGetValue (key, out m)) return m;
			for (Type t = type; t != null && m == null && t != typeof (MonoBehaviour); t = t.BaseType)
				m = t.GetMethods (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where (x => x.Name == name && x.GetParameters ().Length <= 1).OrderByDescending (x => x.GetParameters ().Length).FirstOrDefault ();
			return methods[key] = m;
		}

		// Calls a message method if the script has one; starts it as a coroutine when it returns IEnumerator.
		internal bool Call (string name, object arg = null) {
			MethodInfo m = Method (GetType (), name);
			if (m == null) return false;
			object[] args = m.GetParameters ().Length == 0 ? null : new[] { arg };
			object result;
			try {
				result = m.Invoke (this, args);
			}
			catch (TargetInvocationException e) {
				// As the engine does: the script's exception is logged and the frame goes on.
				Engine.Log (LogType.Exception, e.InnerException);
				return true;
			}
			if (result is IEnumerator) StartCoroutine ((IEnumerator)result);
			return true;
		}

		internal bool Receive (string name, object arg) { return Call (name, arg); }

		public Coroutine StartCoroutine (IEnumerator routine) { return StartCoroutine (routine, null); }

		public Coroutine StartCoroutine (string methodName) { return StartCoroutine (methodName, null); }

		public Coroutine StartCoroutine (string methodName, object value) {
			MethodInfo m = Method (GetType (), methodName);
			object[] args = m.GetParameters ().Length == 0 ? null : new[] { value };
			// A method name the script lacks leaves m null and throws a NullReferenceException
			// here, whereas Unity logs an error that the coroutine couldn't be started and carries
			// on.
			return StartCoroutine ((IEnumerator)m.Invoke (this, args), methodName);
		}

		internal Coroutine StartCoroutine (IEnumerator routine, string name) {
			var co = new Coroutine (this, routine, name);
			coroutines.Add (co);
			co.Step ();
			return co;
		}

		public void StopCoroutine (string methodName) {
			foreach (Coroutine co in coroutines.Where (c => c.name == methodName).ToArray ()) co.Stop ();
		}

		public void StopAllCoroutines () {
			foreach (Coroutine co in coroutines.ToArray ()) co.Stop ();
		}

		public static void print (object message) { Debug.Log (message); }
	}

	public class YieldInstruction {}

	public class WaitForSeconds : YieldInstruction {
		internal float seconds;
		public WaitForSeconds (float seconds) { this.seconds = seconds; }
	}

	public class WaitForEndOfFrame : YieldInstruction {}

	public class WaitForFixedUpdate : YieldInstruction {}

	public class AsyncOperation : YieldInstruction {
		public bool isDone { get; internal set; }
	}

	// A running coroutine: a stack of nested iterators and what its top waits for.
	public sealed class Coroutine : YieldInstruction {
		internal readonly MonoBehaviour owner;
		internal readonly string name;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator> ();
		internal bool done;
		object waitingFor;
		float resumeTime;
		int resumeFrame;
		Coroutine next; // waits for this one, and goes on as soon as this one ends, as in the engine

		internal Coroutine (MonoBehaviour owner, IEnumerator routine, string name) {
			this.owner = owner;
			this.name = name;
			stack.Push (routine);
		}

		internal void Stop () {
			done = true;
			owner.coroutines.Remove (this);
		}

		internal bool WaitsFor (Type kind) { return waitingFor != null && waitingFor.GetType () == kind; }

		// Whether the coroutine may resume now, in the frame's coroutine phase.
		internal bool Ready () {
			if (done) return false;
			if (waitingFor is WaitForEndOfFrame || waitingFor is WaitForFixedUpdate) return false;
			if (Time.frameCount <= resumeFrame) return false;
			if (waitingFor is WaitForSeconds) return Time.time >= resumeTime;
			if (waitingFor is Coroutine) return ((Coroutine)waitingFor).done;
			if (waitingFor is AsyncOperation) return ((AsyncOperation)waitingFor).isDone;
			if (waitingFor is WWW) return ((WWW)waitingFor).isDone;
			return true;
		}

		internal void Step () {
			waitingFor = null;
			while (!done) {
				IEnumerator top = stack.Peek ();
				bool more;
				try {
					more = top.MoveNext ();
				}
				catch (Exception e) {
					Engine.Log (LogType.Exception, e);
					Stop ();
					return;
				}
				if (!more) {
					stack.Pop ();
					if (stack.Count == 0) { Stop (); if (next != null && !next.done) next.Step (); return; }
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator) { stack.Push ((IEnumerator)y); continue; }
				waitingFor = y;
				resumeFrame = Time.frameCount;
				if (y is WaitForSeconds) resumeTime = Time.time + ((WaitForSeconds)y).seconds;
				if (y is Coroutine && ((Coroutine)y).done) continue;
				if (y is Coroutine) ((Coroutine)y).next = this;
				return;
			}
		}
	}
}
