/*
 * Keeps one cached instance per type behind a lock, hands out fresh instances, and holds two
 * settable service references. GetUniqInstance builds an object with Activator.CreateInstance on
 * the first request for a type and returns that same object afterwards, while GetInstance builds a
 * new one on every call. For a class T, Activator needs a public parameterless constructor.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System;
using System.Security.Policy;
using Microsoft.CSharp.RuntimeBinder;
using NorvoNor.API;
using System.Timers;
using NorvoNor.UI;

namespace NorvoNor
{
    public static class InstanceManager
    {
        public static T GetUniqInstance<T>()
        {
            Type objType = typeof(T);
            // The lock makes the check and the add one step, so two threads asking for the same
            // type get the same object.
            lock (instanceCreatorLock)
            {
                if (!m_InstanceDict.ContainsKey(objType))
                {
                    dynamic newObj = Activator.CreateInstance<T>();
                    m_InstanceDict.Add(objType, newObj);
                }
                // The dynamic value is converted back to T on return.
                return m_InstanceDict[objType];
            }
        }

        public static T GetInstance<T>()
        {
            dynamic newObj = Activator.CreateInstance<T>();
            return newObj;
        }

        /// <summary>
        /// A plain static slot with no locking: the last assignment wins.
        /// </summary>
        public static IApiRelayHelper ApiRelayHelper
        {
            get { return m_ApiRelayHelper; }
            set { m_ApiRelayHelper = value; }
        }

        public static IAdhocAnalysis AdhocAnalysis
        {
            get { return m_AdhocAnalysis; }
            set { m_AdhocAnalysis = value; }
        }

        static Dictionary<Type, dynamic> m_InstanceDict = new Dictionary<Type, dynamic>();
        static object instanceCreatorLock = new Object();

        private static IApiRelayHelper m_ApiRelayHelper = null;
        private static IAdhocAnalysis m_AdhocAnalysis = null;
    }
}
