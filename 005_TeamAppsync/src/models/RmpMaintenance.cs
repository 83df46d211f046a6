/*
 * One maintenance notice: its text, a notify time and a time window, all times nullable fields.
 */
using System;

namespace GarmeDor.models
{
    public class RmpMaintenance
    {
        public string id;
        public string title;
        public string message;
        public DateTime? notify_at;
        public DateTime? time_start;
        public DateTime? time_end;
        public DateTime? created_at;
        public DateTime? last_modified;
    }
}
