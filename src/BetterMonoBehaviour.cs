using System;
using System.Collections;
using UnityEngine;

// Base of the scene singletons and of the polling buttons. Instance is found lazily in the scene,
// since the subclasses keep their own private Awake. Start calls OnStart; while a subclass has set
// UpdateMethod (ToggleButton, RadioButton, OrientationManager), it is called every UpdateRate seconds
// from LateUpdate (subclasses keep their own Update), the first time on the first frame. Log writes
// only when DebugEnabled; LogError always writes.
public class BetterMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance_;

    public static T Instance
    {
        get
        {
            if (instance_ == null)
                instance_ = FindObjectOfType<T>();
            return instance_;
        }
    }

    public bool DebugEnabled;
    public float UpdateRate;
    public Action UpdateMethod;
    private float untilUpdate;

    private void Start()
    {
        OnStart();
    }

    public virtual void OnStart()
    {
    }

    private void LateUpdate()
    {
        if (UpdateMethod == null)
            return;
        untilUpdate -= Time.deltaTime;
        if (untilUpdate <= 0f)
        {
            untilUpdate = UpdateRate;
            UpdateMethod();
        }
    }

    // Calls method after time seconds, like MonoBehaviour.Invoke but with the method itself.
    public void Invoke(Action method, float time)
    {
        StartCoroutine(_Invoke(method, time));
    }

    private IEnumerator _Invoke(Action method, float time)
    {
        yield return new WaitForSeconds(time);
        method();
    }

    public void Log(params object[] message)
    {
        if (DebugEnabled)
            Debug.Log(typeof(T).Name + ": " + string.Join(" ", message));
    }

    public void LogError(params object[] message)
    {
        Debug.LogError(typeof(T).Name + ": " + string.Join(" ", message));
    }
}
