/*
 * Queues create, update and delete requests for asset timestamps to a background loop that sends
 * them to the server. The returned records from creates and updates are collected for the caller
 * to poll. A single static Mutex guards both the job queue and the result queue. Times are
 * converted to UTC when a job is queued and back to local time in PopResult.
 */
using ElneRel.SmartDispo.BusinessObjects;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace WPF_Smart.Controls
{
    /// <summary>
    /// One queued request. For creates, oldid keeps the id the timestamp had before the server
    /// assigned one, so the caller can match the returned record to its local copy.
    /// </summary>
    class Job
    {
        public enum JobTypes { JT_CREATE, JT_UPDATE, JT_DELETE };

        public JobTypes type;
        private AssetTimestamp _timestamp = null;
        public long oldid; // Id vor dem Create

        public AssetTimestamp timestamp
        {
            get { return _timestamp; }
            set { _timestamp = value; }
        }
    }
    
    public class TimestampAsyncWriter
    {
        private static TimestampAsyncWriter instance = new TimestampAsyncWriter();

        private static BackgroundWorker worker = null;

        private static Queue<Job> Joblist = new Queue<Job>();
        private static Queue<Job> ResultList = new Queue<Job>();
        /// <summary>
        /// A Mutex belongs to the thread that acquired it, so every WaitOne is paired with a
        /// ReleaseMutex in the same method on the same thread.
        /// </summary>
        private static Mutex Mutex = new Mutex(false);

        private TimestampAsyncWriter()
        {
            worker = new System.ComponentModel.BackgroundWorker();
            worker.DoWork += new System.ComponentModel.DoWorkEventHandler(Worker_DoWork);
        }

        public static TimestampAsyncWriter Instance
        {
            get
            {
                return instance;
            }
        }
        
        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            Worker();
        }

        private static void Worker()
        {
            Job job;

            // The loop never exits; when the queue is empty it checks again every 100 ms.
            while (true)
            {
                job = null;

                Mutex.WaitOne();
                if (Joblist.Count > 0)
                {
                    job = Joblist.Dequeue();
                }
                // The lock is released before the server call, so other threads can keep queuing
                // during slow network work.
                Mutex.ReleaseMutex();

                if (job == null)
                {
                    Thread.Sleep(100);
                }
                else
                {
                    try
                    {
                    if (job.timestamp != null)
                    {
                        switch (job.type)
                        {
                            case Job.JobTypes.JT_CREATE:
                                // The job's timestamp is replaced by the server's reply; a null
                                // reply means no result is reported.
                                job.timestamp = Model.Instance.Client.CreateAssetTimestamp(job.timestamp);
                                if (job.timestamp != null)
                                {
                                    Mutex.WaitOne();
                                    ResultList.Enqueue(job);
                                    Mutex.ReleaseMutex();
                                }
                                break;
                            case Job.JobTypes.JT_UPDATE:
                                job.timestamp = Model.Instance.Client.UpdateAssetTimestamp(job.timestamp);
                                if (job.timestamp != null)
                                {
                                    Mutex.WaitOne();
                                    ResultList.Enqueue(job);
                                    Mutex.ReleaseMutex();
                                }
                                break;
                            case Job.JobTypes.JT_DELETE:
                                // Deletes produce no entry in ResultList, so PopResult never
                                // reports them.
                                Model.Instance.Client.DeleteAssetTimestamp(job.timestamp);
                                break;
                        }
                    }
                    }
                    catch (Exception)
                    {
                        // A failed server call drops this job; the loop continues with the next one.
                    }
                }
            }
        }

        private Boolean JobListEmpty()
        {
            Boolean empty = false;

            Mutex.WaitOne();

            empty = (Joblist.Count == 0);

            Mutex.ReleaseMutex();

            return empty;
        }

        private Boolean ResultListEmpty()
        {
            Boolean empty = false;

            Mutex.WaitOne();

            empty = (ResultList.Count == 0);

            Mutex.ReleaseMutex();

            return empty;
        }

        /// <summary>
        /// Returns as soon as the worker has taken the last job off the queue; that job may still
        /// be in progress.
        /// </summary>
        private void WaitForJobListEmpty()
        {
            while (JobListEmpty() == false)
            {
                Thread.Sleep(100);
            }
        }
        
        private void CreateTimestamp(AssetTimestamp timestamp)
        {
            if (timestamp == null)
            {
                return;
            }
            // Changes the caller's object. Example: 10:00 local at UTC+2 becomes 08:00 UTC. A
            // value already marked UTC stays unchanged.
            timestamp.Timestamp = timestamp.Timestamp.ToUniversalTime(); // Zeitstempel nach UTC Konvertieren

            Job job = new Job();
            job.timestamp = timestamp; 
            job.type = Job.JobTypes.JT_CREATE;
            // Captured before the server replaces the id, so PopResult can return it as OldID.
            job.oldid = timestamp.AssetTimestampID;

            Mutex.WaitOne();

            Joblist.Enqueue(job);

            Mutex.ReleaseMutex();
        }
        
        private void UpdateTimestamp(AssetTimestamp timestamp)
        {
            if (timestamp == null)
            {
                return;
            }
            timestamp.Timestamp = timestamp.Timestamp.ToUniversalTime(); // Zeitstempel nach UTC Konvertieren

            Job job = new Job();
            job.timestamp = timestamp;
            job.type = Job.JobTypes.JT_UPDATE;
            job.oldid = timestamp.AssetTimestampID;

            Mutex.WaitOne();

            Joblist.Enqueue(job);

            Mutex.ReleaseMutex();
        }

        private void DeleteTimestamp(AssetTimestamp timestamp)
        {
            if (timestamp == null)
            {
                return;
            }
            timestamp.Timestamp = timestamp.Timestamp.ToUniversalTime(); // Zeitstempel nach UTC Konvertieren

            Job job = new Job();
            job.timestamp = timestamp;
            // oldid is not set, so it stays 0 for deletes.
            job.type = Job.JobTypes.JT_DELETE;

            Mutex.WaitOne();

            Joblist.Enqueue(job);

            Mutex.ReleaseMutex();
        }

        /// <summary>
        /// Returns false, with a null stamp, an OldID of 0 and created set to false, when no result
        /// is waiting. Otherwise it dequeues the oldest result.
        /// </summary>
        public Boolean PopResult(out AssetTimestamp stamp, out long OldID, out Boolean created)
        {
            if (ResultListEmpty())
            {
                stamp = null;
                OldID = 0;
                created = false;
                return false;
            }

            Mutex.WaitOne();

            Job job = ResultList.Dequeue();

            Mutex.ReleaseMutex();

            stamp = job.timestamp;
            if (stamp != null)
            {
                // Undoes the UTC conversion made when the job was queued, so the caller gets local
                // time again.
                stamp.Timestamp = stamp.Timestamp.ToLocalTime(); // Zeitstempel zurück konvertieren
            }
            OldID = job.oldid;
            // true for a create, false for an update; deletes never reach this queue.
            created = (job.type == Job.JobTypes.JT_CREATE);

            return true;
        }
    }


}
