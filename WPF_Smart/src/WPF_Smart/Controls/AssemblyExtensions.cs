/*
 * Returns the last-write time of the assembly's file on disk, expressed in local time.
 */
using System;
using System.IO;
using System.Reflection;

namespace WPF_Smart.Controls
{
    public static class AssemblyExtensions
    {

        public static DateTime GetLinkerTime(this Assembly assembly)
        {
            return File.GetLastWriteTime(assembly.Location).ToLocalTime();
        }
    }
}
