/*
 * Builds a plain Exception from a message for callers to throw.
 */
using System;

namespace WellaVia.Utilities.Tools
{
    public class Oops
    {
        public static Exception Oh(string msg)
        {
            return new Exception(msg);
        }
    }
}
