using System;
using UnityEngine;
using System.Collections.Generic;
using System.Threading;

public class ThreadQueuer : MonoBehaviour
{
	private static ThreadQueuer _instance;
	
	public static ThreadQueuer Instance
	{
		get
		{
			return _instance;
		}
	}

	private List<Action> functionsToRunInMainThread = new List<Action>();

	public static void Init()
	{
		GameObject go = new GameObject();
		_instance = go.AddComponent<ThreadQueuer>();
		DontDestroyOnLoad(go);
	}

	// Update is called once per frame
	void Update () {
		// Runs on the main thread and empties the queue, including actions queued while it runs.
		// Save threads queue into the same list, so both sides take its lock.
		while (true)
		{
			Action action;
			lock (functionsToRunInMainThread)
			{
				if (functionsToRunInMainThread.Count == 0)
					break;
				action = functionsToRunInMainThread[0];
				functionsToRunInMainThread.RemoveAt(0);
			}
			action();
		}
	}

	public void QueueMainThreadFunction(Action someFunction)
	{
		lock (functionsToRunInMainThread)
			functionsToRunInMainThread.Add(someFunction);
	}

	private List<SerializedData.SaveOperation> saveThreadQueue = new List<SerializedData.SaveOperation>();

	public void Save(SerializedData.SaveOperation save)
	{
		// Saves run one at a time: only the first in the queue starts here, and each later one
		// starts when SaveFinished removes the one before it.
		lock (saveThreadQueue)
		{
			this.saveThreadQueue.Add(save);
			
			// if this was the first save to go in the queue, start it
			if (this.saveThreadQueue.Count == 1)
			{
				this.QueueMainThreadFunction(GameLevel.OnSaveBegin);
				this.StartSave(save);
			}
		}
	}

	public void SaveFinished(SerializedData.SaveOperation save)
	{
		// The finished save has to be removed before the count is checked; a save missing from the
		// list leaves the head save to be started again.
		lock (saveThreadQueue)
		{
			this.saveThreadQueue.Remove(save);
			
			// if there's another save that needs to go, start it
			if (this.saveThreadQueue.Count > 0)
			{
				var nextSave = this.saveThreadQueue[0];
				StartSave(nextSave);
			}
			else
			{
				// The end callback is queued to the main thread because SaveFinished can be called
				// from the save thread.
				this.QueueMainThreadFunction(GameLevel.OnSaveEnd);
			}
		}
	}

	private void StartSave(SerializedData.SaveOperation save)
	{
		if (GameSettings.Platform.UseThreadedSaving())
		{
			CallInThread(save.doLazySave);
		}
		else
		{
			// When the platform does not use threaded saving, the save runs right here on the
			// calling thread.
			save.doLazySave();
		}
	}

	public static Thread CallInThread(Action func, System.Threading.ThreadPriority priority = System.Threading.ThreadPriority.Normal)
	{
		ThreadStart threadStart = new ThreadStart(func);
		Thread thread = new Thread (threadStart);
		thread.Priority = priority;
		thread.Start();
		return thread;
	}
}
