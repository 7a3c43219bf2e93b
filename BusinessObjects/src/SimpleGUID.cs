/*
 * Builds a long identifier from a counter-seeded random value times 2003, XORed with the caller's
 * seed and current clock ticks.
 */
using System;


namespace ElneRel.SmartDispo.BusinessObjects
{
    public class SimpleGUID
    {
        static int counter;

        public static long getGUID(long seed = 0)
        {
            counter++;
            long ticks = DateTime.Now.Ticks;
            var r = new Random(counter);
            return ((long)(r.NextDouble() * long.MaxValue)) * 2003 ^ seed ^ ticks;
        }
    }
}
