#pragma warning disable 1591

namespace VELRINIX.Badging
{
    
    
    /// <summary>
    /// Summary description for DFWTRIPBadgeAck.
    /// </summary>
    public class DFWTRIPBadgeAck : CrystalDecisions.CrystalReports.Engine.ReportClass
    {
        
        public DFWTRIPBadgeAck()
        {
        }
        
        /// <summary>
        /// Every property override in this class has an empty setter. Assignments compile and run
        /// but are dropped, and the getter keeps returning its fixed value.
        /// </summary>
        public override string ResourceName
        {
            get
            {
                return "DFWTRIPBadgeAck.rpt";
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
        /// This namespace-qualified string must match the manifest name of the embedded .rpt.
        /// Changing the namespace or the resource name without updating this string leaves the
        /// layout unfindable.
        /// </summary>
        public override string FullResourceName
        {
            get
            {
                return "VELRINIX.Badging.DFWTRIPBadgeAck.rpt";
            }
            set
            {
            }
        }
        
        /// <summary>
        /// Each SectionN property reads the section at zero-based position N-1 of the loaded
        /// layout, so Section1 is Sections[0] and Section5 is Sections[4]. These properties depend
        /// on the layout defining at least five sections. Reordering sections in the .rpt silently
        /// changes which section each property returns.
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
    /// Summary description for CachedDFWTRIPBadgeAck.
    /// </summary>
    [global::System.Drawing.ToolboxBitmap(typeof(CrystalDecisions.Shared.ExportOptions), "report.bmp")]
    public class CachedDFWTRIPBadgeAck : global::System.ComponentModel.Component, CrystalDecisions.ReportSource.ICachedReport
    {
        
        public CachedDFWTRIPBadgeAck()
        {
        }
        
        /// <summary>
        /// Always reports true. Like every property below it, writes are discarded.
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
        /// Returns false, so this cached component does not share database logon information.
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
                // Uses the library's default cache lifetime rather than a lifetime of its own.
                return CrystalDecisions.ReportSource.CachedReportConstants.DEFAULT_TIMEOUT;
            }
            set
            {
            }
        }
        
        /// <summary>
        /// Each call builds a separate report object, so reports created here never share
        /// per-instance state.
        /// </summary>
        public virtual CrystalDecisions.CrystalReports.Engine.ReportDocument CreateReport()
        {
            DFWTRIPBadgeAck rpt = new DFWTRIPBadgeAck();
            // Copying Site places the new report in the same component container as this wrapper.
            rpt.Site = this.Site;
            return rpt;
        }
        
        /// <summary>
        /// Returning null adds no request-specific part to the cache key, so this class does not
        /// tell requests apart by anything it computes.
        /// </summary>
        public virtual string GetCustomizedCacheKey(CrystalDecisions.Shared.RequestContext request)
        {
            return null;
        }
    }
}
