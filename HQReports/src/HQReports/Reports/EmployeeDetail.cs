/*
 * Binds the embedded Crystal Reports layout EmployeeDetail.rpt to a typed ReportClass, so the
 * report can be created with a plain constructor. The resource-name overrides point the engine at
 * the embedded .rpt, and the engine builds ReportDefinition from it. Each of the fifteen Section
 * properties returns one band of that definition by fixed position, from Sections[0] to
 * Sections[14]. Because the getters pick by position and not by name, adding, removing or
 * reordering sections in the .rpt shifts which band each property returns unless the indexes here
 * are updated too.
 */
namespace HQReports.Reports {
    /// <summary>
    /// Summary description for EmployeeDetail.
    /// </summary>
    public class EmployeeDetail : global::CrystalDecisions.CrystalReports.Engine.ReportClass {
        
        /// <summary>
        /// Holds no state of its own; everything comes from ReportClass.
        /// </summary>
        public EmployeeDetail() {
        }

        /// <summary>
        /// Short name of the layout file; writes are dropped, so callers cannot point this class at
        /// another report.
        /// </summary>
        public override string ResourceName {
            get {
                return "EmployeeDetail.rpt";
            }
            set {
                // do nothing
            }
        }
        
        /// <summary>
        /// Fixed at true; the setter ignores its value.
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
        /// Manifest name of the embedded .rpt: namespace, folder and file name joined with dots, as
        /// in HQReports.Reports.EmployeeDetail.rpt; it has to change with any move or rename of the
        /// file.
        /// </summary>
        public override string FullResourceName {
            get {
                return "HQReports.Reports.EmployeeDetail.rpt";
            }
            set {
                // do nothing
            }
        }  
        
        /// <summary>
        /// Browsable(false) hides each section property from the property grid, and Hidden keeps
        /// the designer from serializing it; Section1 is the first band, Sections[0].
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
        public global::CrystalDecisions.CrystalReports.Engine.Section Section3 {
            get {
                return this.ReportDefinition.Sections[2];
            }
        }
        
        /// <summary>
        /// Numbering skips here: Section6 follows Section3 at Sections[3], while Section4 and
        /// Section5 are the last two bands, Sections[13] and Sections[14].
        /// </summary>
        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibilityAttribute(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section Section6 {
            get {
                return this.ReportDefinition.Sections[3];
            }
        }
        
        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibilityAttribute(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section Section7 {
            get {
                return this.ReportDefinition.Sections[4];
            }
        }
        
        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibilityAttribute(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section Section8 {
            get {
                return this.ReportDefinition.Sections[5];
            }
        }

        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibilityAttribute(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section Section9 {
            // Section9 is the seventh band, Sections[6], so a property's number is no guide to its
            // index.
            get {
                return this.ReportDefinition.Sections[6];
            }
        }
        
        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibilityAttribute(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section Section10 {
            get {
                return this.ReportDefinition.Sections[7];
            }
        }
        
        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibilityAttribute(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section Section11 {
            get {
                // Section11 and Section12 take Sections[8] and Sections[9], just before the first
                // extra detail band.
                return this.ReportDefinition.Sections[8];
            }
        }
        
        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibilityAttribute(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section Section12 {
            get {
                return this.ReportDefinition.Sections[9];
            }
        }
        
        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibilityAttribute(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section DetailSection2 {
            get {
                // DetailSection2 sits at Sections[10], between Section12 and Section13, so the
                // layout holds more than one detail band.
                return this.ReportDefinition.Sections[10];
            }
        }
        
        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibilityAttribute(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section Section13 {
            get {
                return this.ReportDefinition.Sections[11];
            }
        }
        
        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibilityAttribute(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section DetailSection3 {
            get {
                // DetailSection3 is Sections[12], the second extra detail band, directly after
                // Section13 at Sections[11].
                return this.ReportDefinition.Sections[12];
            }
        }
        
        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibilityAttribute(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section Section4 {
            get {
                // Section4 returns Sections[13], the second-to-last band, even though its number
                // suggests an early position.
                return this.ReportDefinition.Sections[13];
            }
        }
        
        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibilityAttribute(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section Section5 {
            get {
                // Last band, Sections[14]; with fifteen sections in the layout this is the highest
                // valid index, and removing a section from the .rpt leaves this getter past the
                // end.
                return this.ReportDefinition.Sections[14];
            }
        }
    }
}
