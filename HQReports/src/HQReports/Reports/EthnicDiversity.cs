/*
 * Wraps a second Crystal Reports layout the same way: fixed resource names and generator flag for
 * the base report class, plus nine read-only properties mapping onto the layout's sections by
 * position. The class holds no state, and each section property reads the live report definition
 * from the base document. Property numbers do not match positions, so the index in each lookup,
 * not the name, decides which section is returned.
 */
namespace HQReports.Reports {
    
    
    /// <summary>
    /// Summary description for EthnicDiversity.
    /// </summary>
    public class EthnicDiversity : global::CrystalDecisions.CrystalReports.Engine.ReportClass {
        
        /// <summary>
        /// Empty; construction is handled entirely by the base report class.
        /// </summary>
        public EthnicDiversity() {
        }
        
        /// <summary>
        /// Fixed layout file name; the empty setter ignores any value assigned.
        /// </summary>
        public override string ResourceName {
            get {
                return "EthnicDiversity.rpt";
            }
            set {
            }
        }

        /// <summary>
        /// Always true, and any value assigned to it is discarded.
        /// </summary>
        public override bool NewGenerator {
            get {
                return true;
            }
            set {
            }
        }

        /// <summary>
        /// Joins the namespace to the file name from ResourceName, so the two must name the same
        /// layout.
        /// </summary>
        public override string FullResourceName {
            get {
                return "HQReports.Reports.EthnicDiversity.rpt";
            }
            set {
            }
        }

        /// <summary>
        /// Each section property casts this to ReportDocument and indexes ReportDefinition.Sections
        /// on every access, so results track the currently loaded definition; the attributes keep
        /// these properties out of property grids and designer serialization.
        /// </summary>
        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibilityAttribute(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section Section1 => ((global::CrystalDecisions.CrystalReports.Engine.ReportDocument)(this)).ReportDefinition.Sections[0];
        
        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibilityAttribute(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section Section2 => ((global::CrystalDecisions.CrystalReports.Engine.ReportDocument)(this)).ReportDefinition.Sections[1];
        
        /// <summary>
        /// Named Section6 yet returns index 2: names and positions run Section1 0, Section2 1,
        /// Section6 2, Section8 3, Section3 4, Section9 5, Section7 6, Section4 7, Section5 8.
        /// </summary>
        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibilityAttribute(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section Section6 => ((global::CrystalDecisions.CrystalReports.Engine.ReportDocument)(this)).ReportDefinition.Sections[2];
        
        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibilityAttribute(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section Section8 => ((global::CrystalDecisions.CrystalReports.Engine.ReportDocument)(this)).ReportDefinition.Sections[3];
        
        /// <summary>
        /// Section3 is index 4 here but index 3 in EQ_Checkout, so the same property name can point
        /// to different positions in different reports.
        /// </summary>
        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibilityAttribute(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section Section3 => ((global::CrystalDecisions.CrystalReports.Engine.ReportDocument)(this)).ReportDefinition.Sections[4];
        
        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibilityAttribute(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section Section9 => ((global::CrystalDecisions.CrystalReports.Engine.ReportDocument)(this)).ReportDefinition.Sections[5];
        
        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibilityAttribute(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section Section7 => ((global::CrystalDecisions.CrystalReports.Engine.ReportDocument)(this)).ReportDefinition.Sections[6];
        
        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibilityAttribute(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section Section4 => ((global::CrystalDecisions.CrystalReports.Engine.ReportDocument)(this)).ReportDefinition.Sections[7];
        
        /// <summary>
        /// Index 8 is the highest used, so this layout must contain at least nine sections for
        /// every lookup to succeed.
        /// </summary>
        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibilityAttribute(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section Section5 => ((global::CrystalDecisions.CrystalReports.Engine.ReportDocument)(this)).ReportDefinition.Sections[8];
        }
}
