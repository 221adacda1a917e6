/*
 * Interrupts a given thread once a countdown in milliseconds runs out, using one WinForms timer
 * per thread, and lets a caller cancel that countdown. A static list, guarded by one lock object,
 * pairs each pending timer with its thread, so a thread has at most one pending countdown at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace AlveRo;

public sealed class DeathNote
{
    static List<Tuple<Timer, System.Threading.Thread>> deathSentences = new List<Tuple<Timer, System.Threading.Thread>>();
    static object shinigami = new object();

    public static void Doom(System.Threading.Thread thread, int countdown)
    {
        // A null thread, or a countdown of zero or less, schedules nothing.
        if (thread == null || countdown <= 0) return;

        Timer timer = null;
        Tuple<Timer, System.Threading.Thread> sentence = null;

        // The check and the add share one lock, so two calls for the same thread cannot both
        // pass the check.
        lock (shinigami)
        {
            sentence = deathSentences.FirstOrDefault(s => s.Item2 == thread);

            if (sentence != null) return; // Already in death sentences

            // Initialize timer
            timer = new Timer() { Interval = countdown };
            sentence = new Tuple<Timer, System.Threading.Thread>(timer, thread);

            deathSentences.Add(sentence);
        }

        // The timer is stopped first, so Tick runs once. Interrupt raises
        // ThreadInterruptedException in the target when it waits, sleeps or joins. The entry is
        // then removed, so a later Doom for the same thread can schedule again.
        timer.Tick += (obj, e) =>
        {
            timer.Stop();
            thread.Interrupt();
            
            lock (shinigami)
            {
                deathSentences.Remove(sentence);
            }
        };
        timer.Start();
    }

    public static void Spare(System.Threading.Thread thread)
    {
        Tuple<Timer, System.Threading.Thread> sentence = null;

        lock (shinigami)
        {
            sentence = deathSentences.FirstOrDefault(s => s.Item2 == thread);
        }

        if (sentence == null) return; // Not in death sentences

        // The lookup ran under the lock, but Stop runs outside it. Stopping keeps the Tick from
        // firing, so the thread is not interrupted. The entry is then removed under the lock.
        sentence.Item1.Stop();

        lock (shinigami)
        {
            deathSentences.Remove(sentence);
        }
    }
}
