/*
 * One incident notice: its text, severity and state, and nullable start, end and record times as
 * public fields.
 */
using System;

namespace GarmeDor.models
{
    public class RmpIncident
    {
        public string id;
        public string title;
        public string message;
        public string severity;
        public string state;
        public DateTime? time_start;
        public DateTime? time_end;
        public DateTime? created_at;
        public DateTime? last_modified;
    }
}
