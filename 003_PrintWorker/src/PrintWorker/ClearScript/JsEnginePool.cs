/*
 * Keeps a shared pool of V8 script engines so scripts reuse engines instead of creating one per
 * run. Callers take an engine with GetEngine and hand it back with ReturnEngine.
 */
using System;
using System.Dynamic;
using System.Text.Json.Serialization;
using System.Text.Json;


using Microsoft.ClearScript.V8;
using Microsoft.Extensions.ObjectPool;
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using Microsoft.Web.WebView2.Core;
using Bradenex.DLabel;
using PrintWorker.Config;

namespace PrintWorker.ClearScript
{
    public static class JsEnginePool
    {
        private static ObjectPool<V8ScriptEngine> pool = null;

        public static void Init(int count = 0)
        {
            PooledObjectPolicy<V8ScriptEngine> pol = new DefaultPooledObjectPolicy<V8ScriptEngine>();
            if (count == 0)
            {
                count = Environment.ProcessorCount;
            }
            // The count caps how many idle engines are kept; Get still creates a new engine when
            // none is idle, so it does not limit concurrent use.
            pool = new DefaultObjectPool<V8ScriptEngine>(pol, count);
        }

        /// <summary>
        /// Lazily initialises on first use, with 2 engines on a Ixmelix PC and the processor count
        /// otherwise. This check is not synchronised across threads.
        /// </summary>
        public static V8ScriptEngine GetEngine()
        {
            if (pool == null)
            {
                int gC = ProjectConfig.IS_DAVID_PC ? 2 : 0;
                Init(gC);
            }
            return pool.Get();
        }

        public static void ReturnEngine(V8ScriptEngine engine)
        {
            // A return made before the pool exists is simply dropped.
            pool?.Return(engine);
        }
    }
}
