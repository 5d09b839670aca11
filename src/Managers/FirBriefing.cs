using System;
using System.Collections.Generic;

namespace Garvelix.Aviation.Managers
{
    /// <summary>
    /// The NOTAMs of one flight information region, as valid at a time.
    /// </summary>
    public class FirBriefing
    {
        private IcaoEntity fir;
        private DateTime validAt;
        private DateTime lastDatabaseChanged;
        private List<Notam> notams;

        public FirBriefing(IcaoEntity fir, DateTime validAt)
        {
            this.fir = fir;
            this.validAt = validAt;
            this.lastDatabaseChanged = validAt;
            this.notams = new List<Notam>();
        }

        public IcaoEntity Fir
        {
            get { return this.fir; }
        }

        public DateTime ValidAt
        {
            get { return this.validAt; }
        }

        /// <summary>
        /// When the NOTAM database that the briefing came from last changed.
        /// </summary>
        public DateTime LastDatabaseChanged
        {
            get { return this.lastDatabaseChanged; }
            set { this.lastDatabaseChanged = value; }
        }

        public List<Notam> Notams
        {
            get { return this.notams; }
        }
    }
}
