/*
 * Builds the analytics backends, each already initialised: a debug logger first in debug builds,
 * then Firebase in every build.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnalyticsImplFactory
{

    public List<BaseAnalyticsImpl> GetImpls()
    {
        var impls = new List<BaseAnalyticsImpl>();

        if (Debug.isDebugBuild)
        {
            var debugImpl = new EditorDebugImpl();
            debugImpl.Init();
            impls.Add(debugImpl);
        }

        var firebaseImpl = new FirebaseImpl();
        firebaseImpl.Init();
        impls.Add(firebaseImpl);

        return impls;
    }
}
