#pragma warning disable 1591

namespace VELRINIX.Badging
{
    
    
    /// <summary>
    /// Summary description for DFWTRIPBadgeAckSP.
    /// </summary>
    public class DFWTRIPBadgeAckSP : CrystalDecisions.CrystalReports.Engine.ReportClass
    {
        
        public DFWTRIPBadgeAckSP()
        {
        }
        
        /// <summary>
        /// The getter always returns the same resource name, and the empty setter ignores any
        /// assignment. The same pattern holds for every overridden property in this class.
        /// </summary>
        public override string ResourceName
        {
            get
            {
                return "DFWTRIPBadgeAckSP.rpt";
            }
            set
            {
            }
        }
        
        public override bool NewGenerator
        {
            get
            {
                return true;
            }
            set
            {
            }
        }
        
        /// <summary>
        /// This string must equal the manifest name under which DFWTRIPBadgeAckSP.rpt is embedded
        /// in the VELRINIX.Badging namespace. If the two drift apart, the layout cannot be loaded.
        /// </summary>
        public override string FullResourceName
        {
            get
            {
                return "VELRINIX.Badging.DFWTRIPBadgeAckSP.rpt";
            }
            set
            {
            }
        }
        
        /// <summary>
        /// The number in each SectionN name is one more than the index it reads: Section2 returns
        /// Sections[1], and Section5 returns Sections[4]. The layout therefore needs five or more
        /// sections, and the meaning of each property follows the section order stored in the .rpt.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section Section1
        {
            get
            {
                return ((CrystalDecisions.CrystalReports.Engine.ReportDocument)(this)).ReportDefinition.Sections[0];
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section Section2
        {
            get
            {
                return ((CrystalDecisions.CrystalReports.Engine.ReportDocument)(this)).ReportDefinition.Sections[1];
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section Section3
        {
            get
            {
                return ((CrystalDecisions.CrystalReports.Engine.ReportDocument)(this)).ReportDefinition.Sections[2];
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section Section4
        {
            get
            {
                return ((CrystalDecisions.CrystalReports.Engine.ReportDocument)(this)).ReportDefinition.Sections[3];
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public CrystalDecisions.CrystalReports.Engine.Section Section5
        {
            get
            {
                return ((CrystalDecisions.CrystalReports.Engine.ReportDocument)(this)).ReportDefinition.Sections[4];
            }
        }
    }
    
    /// <summary>
    /// Summary description for CachedDFWTRIPBadgeAckSP.
    /// </summary>
    [global::System.Drawing.ToolboxBitmap(typeof(CrystalDecisions.Shared.ExportOptions), "report.bmp")]
    public class CachedDFWTRIPBadgeAckSP : global::System.ComponentModel.Component, CrystalDecisions.ReportSource.ICachedReport
    {
        
        public CachedDFWTRIPBadgeAckSP()
        {
        }
        
        /// <summary>
        /// Fixed at true. Like the other caching properties here, it ignores writes.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual bool IsCacheable
        {
            get
            {
                return true;
            }
            set
            {
            }
        }
        
        /// <summary>
        /// Always false, so database logon details are kept per report rather than shared through
        /// this wrapper.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual bool ShareDBLogonInfo
        {
            get
            {
                return false;
            }
            set
            {
            }
        }
        
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public virtual System.TimeSpan CacheTimeOut
        {
            get
            {
                // Defers to the library constant instead of choosing a timeout here.
                return CrystalDecisions.ReportSource.CachedReportConstants.DEFAULT_TIMEOUT;
            }
            set
            {
            }
        }
        
        /// <summary>
        /// Returns a newly constructed report on every call, never a stored one.
        /// </summary>
        public virtual CrystalDecisions.CrystalReports.Engine.ReportDocument CreateReport()
        {
            DFWTRIPBadgeAckSP rpt = new DFWTRIPBadgeAckSP();
            // Passes on this component's Site so the report sits in the same container.
            rpt.Site = this.Site;
            return rpt;
        }
        
        /// <summary>
        /// A null key means this wrapper contributes nothing request-specific to caching.
        /// </summary>
        public virtual string GetCustomizedCacheKey(CrystalDecisions.Shared.RequestContext request)
        {
            return null;
        }
    }
}
