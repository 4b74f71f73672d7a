/*
 * Binds the embedded Crystal Reports layout CurrentCheckouts.rpt to a typed ReportClass, so
 * callers can create the report with a plain constructor. The resource-name overrides tell the
 * engine which embedded .rpt to load. Each Section property reads one band of the loaded
 * ReportDefinition by its position. The getters only work once ReportDefinition is available from
 * the base class, and their indexes must match the order of sections saved in the .rpt file.
 */
namespace HQReports.Reports {
    /// <summary>
    /// Summary description for CurrentCheckouts.
    /// </summary>
    public class CurrentCheckouts : global::CrystalDecisions.CrystalReports.Engine.ReportClass {
        
        /// <summary>
        /// Does no setup of its own; loading and all report state are left to ReportClass.
        /// </summary>
        public CurrentCheckouts() {
        }

        /// <summary>
        /// Short file name of the layout; the setter discards any value, so the name stays fixed to
        /// this class.
        /// </summary>
        public override string ResourceName {
            get {
                return "CurrentCheckouts.rpt";
            }
            set {
                // do nothing
            }
        }
        
        /// <summary>
        /// Always returns true; any assigned value is ignored.
        /// </summary>
        public override bool NewGenerator {
            get {
                return true;
            }
            set {
                // do nothing
            }
        }
        
        /// <summary>
        /// Manifest name of the embedded resource, built from the default namespace, the Reports
        /// folder and the file name joined with dots; moving or renaming the .rpt changes that name
        /// and must be matched here.
        /// </summary>
        public override string FullResourceName {
            get {
                return "HQReports.Reports.CurrentCheckouts.rpt";
            }
            set {
                // do nothing
            }
        }
        
        /// <summary>
        /// Browsable(false) keeps these properties out of the property grid, and Hidden stops the
        /// designer from writing them into code; Section1 is the first band, Sections[0].
        /// </summary>
        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibilityAttribute(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section Section1 {
            get {
                return this.ReportDefinition.Sections[0];
            }
        }

        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibilityAttribute(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section Section2 {
            get {
                return this.ReportDefinition.Sections[1];
            }
        }
        
        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibilityAttribute(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section Section9 {
            // Names do not follow index order: Section9 returns the third band, Sections[2], and
            // Section10 returns Sections[4].
            get {
                return this.ReportDefinition.Sections[2];
            }
        }
        
        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibilityAttribute(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section Section3 {
            get {
                return this.ReportDefinition.Sections[3];
            }
        }
        
        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibilityAttribute(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section Section10 {
            get {
                return this.ReportDefinition.Sections[4];
            }
        }
        
        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibilityAttribute(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section Section4 {
            get {
                return this.ReportDefinition.Sections[5];
            }
        }

        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibilityAttribute(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section Section5 {
            get {
                // Last of the seven bands, Sections[6]; if the .rpt holds fewer sections, this
                // index falls past the end of the collection.
                return this.ReportDefinition.Sections[6];
            }
        }
    }
}
