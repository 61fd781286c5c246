/*
 * Android application object that stores the running instance in a static field when the process
 * starts, and can tell whether the code runs in the app's main process.
 */
using Android.App;
using Android.Content;
using Android.Preferences;
using Android.Runtime;
using Android.OS;
using Android.Net;
using Org.Json;

using System;
using System.Collections.Generic;
namespace LanlaLix
{
    [Application]
    public class App : Application
    {
        /// <summary>
        /// Set by OnCreate to the running instance; null before that.
        /// </summary>
        public static App Current;

        public App(IntPtr handle, JniHandleOwnership ownerShip) : base(handle, ownerShip)
        {
            
        }

        public override void OnCreate()
        {
            base.OnCreate();
            Current = this;
        }

        public void RegisterPush()
        {
           
        }

        public void UnregisterPush()
        {
           
        }

        private bool ShouldInit()
        {
            // Finds this process by pid in the running process list and returns true only when
            // that entry's name equals the package name, which is the name of the default main
            // process.
            ActivityManager am = GetSystemService(Context.ActivityService).JavaCast<ActivityManager>();
            IList<ActivityManager.RunningAppProcessInfo> processInfos = am.RunningAppProcesses;
            string mainProcessName = PackageName;
            int myPid = Process.MyPid();
            foreach (ActivityManager.RunningAppProcessInfo info in processInfos)
            {
                if (info.Pid == myPid && mainProcessName.Equals(info.ProcessName))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
