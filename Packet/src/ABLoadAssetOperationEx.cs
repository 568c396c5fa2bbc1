/// <summary>
/// Wraps an asset load so it can finish with an object given directly, switch once to an
/// alternative load when the first one yields no asset, fall back to a factory-made object, and
/// have the result checked by a callback. SetDoneCallback starts the first load, so the operation
/// and fallback functions must be set before it. Everything happens while isDone is polled. A
/// rejected result forces isDone false and schedules Retry, which unloads unused assets and loads
/// again over the next frames.
/// </summary>
public class ABLoadAssetOperationEx : ABManager.ABOperation
{
    private ABManager.ABLoadAssetOperation loadAssetOperation;
    private UnityEngine.Object directObj;
    private bool directObjSet;
    private System.Func<ABManager.ABLoadAssetOperation> loadAssetOperationFunc;
    private System.Func<ABManager.ABLoadAssetOperation> operationFuncForAlternative;
    private System.Func<UnityEngine.Object> failDoneFunc;
    private System.Func<UnityEngine.Object, bool> doneCallback;
    private bool callbackCalled;
    private bool alternativeOpeartionStarted;

    /// <summary>
    /// Nulling the operation makes isDone report false while waiting; one frame passes on each side
    /// of the unload before loading again.
    /// </summary>
    private System.Collections.IEnumerator Retry()
    {
        loadAssetOperation = null;
        yield return 0;
        ResourceUnloadManager.UnloadUnusedAssets(true);
        yield return 0;
        StartLoading();
    }

    /// <summary>
    /// Resetting both flags lets the alternative load and the callback each happen once more for
    /// the new attempt.
    /// </summary>
    private void StartLoading()
    {
        callbackCalled = false;
        alternativeOpeartionStarted = false;
        loadAssetOperation = loadAssetOperationFunc();
    }

    public void SetOperationFunc(System.Func<ABManager.ABLoadAssetOperation> loadAssetOperationFunc)
    {
        this.loadAssetOperationFunc = loadAssetOperationFunc;
    }

    public void SetOperationFuncForAlternative(System.Func<ABManager.ABLoadAssetOperation> operationFuncForAlternative)
    {
        this.operationFuncForAlternative = operationFuncForAlternative;
    }

    public void SetFailDoneFunction(System.Func<UnityEngine.Object> func)
    {
        failDoneFunc = func;
    }

    /// <summary>
    /// Setting the callback starts loading, so SetOperationFunc must already have been called.
    /// </summary>
    public void SetDoneCallback(System.Func<UnityEngine.Object, bool> callback)
    {
        doneCallback = callback;
        StartLoading();
    }

    public override bool Update()
    {
        return loadAssetOperation != null && loadAssetOperation.Update();
    }

    public ABLoadAssetOperationEx SetDirect(UnityEngine.Object obj)
    {
        directObj = obj;
        directObjSet = true;
        return this;
    }

    public UnityEngine.Object asset
    {
        // A direct object wins even when it is null.
        get { return directObjSet ? directObj : loadAssetOperation.asset; }
    }

    public override bool isDone
    {
        get
        {
            if (directObjSet)
            {
                return true;
            }
            bool done = loadAssetOperation != null && loadAssetOperation.isDone;
            // A finished load with no asset gets one chance at the alternative operation; after
            // that, or with no alternative, the fallback object is stored through SetDirect.
            if (done && loadAssetOperation.asset == null)
            {
                if (operationFuncForAlternative != null && !alternativeOpeartionStarted)
                {
                    loadAssetOperation = operationFuncForAlternative();
                    alternativeOpeartionStarted = true;
                    done = loadAssetOperation.isDone;
                }
                else if (failDoneFunc != null && !directObjSet)
                {
                    SetDirect(failDoneFunc());
                }
            }
            // The callback sees whatever asset now returns, including a fallback object; on
            // rejection callbackCalled stays true until Retry restarts loading.
            if (done && !callbackCalled)
            {
                bool accepted = doneCallback(asset);
                callbackCalled = true;
                if (!accepted)
                {
                    done = false;
                    MonoSingleton<GlobalSingleton>.instance.StartCoroutine(Retry());
                }
            }
            return done;
        }
    }
}
