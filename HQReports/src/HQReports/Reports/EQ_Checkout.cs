/*
 * Wraps one Crystal Reports layout as a typed report class: overridden properties give the base
 * class fixed resource names and a fixed generator flag, and seven read-only properties expose the
 * layout's sections by position. The class keeps no state of its own, so every section lookup goes
 * back to the report definition held by the base document.
 */
namespace HQReports.Reports {
    
    
    /// <summary>
    /// Summary description for EQ_Checkout.
    /// </summary>
    public class EQ_Checkout : global::CrystalDecisions.CrystalReports.Engine.ReportClass {
        
        /// <summary>
        /// Does nothing of its own; all setup comes from the base report class constructor.
        /// </summary>
        public EQ_Checkout() {
        }
        
        /// <summary>
        /// Returns the bare layout file name, and the empty setter drops any assignment, so the
        /// value never changes.
        /// </summary>
        public override string ResourceName {
            get {
                return "EQ_Checkout.rpt";
            }
            set {
            }
        }

        /// <summary>
        /// Always true; assignments are discarded in the same way as for the resource names.
        /// </summary>
        public override bool NewGenerator {
            get {
                return true;
            }
            set {
            }
        }

        /// <summary>
        /// Pairs the namespace with the same file name ResourceName returns, so renaming one
        /// without the other leaves the two disagreeing.
        /// </summary>
        public override string FullResourceName {
            get {
                return "HQReports.Reports.EQ_Checkout.rpt";
            }
            set {
            }
        }

        /// <summary>
        /// Every read casts to ReportDocument and indexes ReportDefinition.Sections again, with
        /// nothing cached; the attributes hide the property from property grids and designer
        /// serialization.
        /// </summary>
        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibilityAttribute(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section Section1 => ((global::CrystalDecisions.CrystalReports.Engine.ReportDocument)(this)).ReportDefinition.Sections[0];

        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibilityAttribute(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section Section2 => ((global::CrystalDecisions.CrystalReports.Engine.ReportDocument)(this)).ReportDefinition.Sections[1];

        /// <summary>
        /// Named Section6 but reads index 2, because properties follow section order in the layout
        /// rather than their numbers.
        /// </summary>
        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibilityAttribute(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section Section6 => ((global::CrystalDecisions.CrystalReports.Engine.ReportDocument)(this)).ReportDefinition.Sections[2];

        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibilityAttribute(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section Section3 => ((global::CrystalDecisions.CrystalReports.Engine.ReportDocument)(this)).ReportDefinition.Sections[3];

        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibilityAttribute(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section Section7 => ((global::CrystalDecisions.CrystalReports.Engine.ReportDocument)(this)).ReportDefinition.Sections[4];

        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibilityAttribute(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section Section4 => ((global::CrystalDecisions.CrystalReports.Engine.ReportDocument)(this)).ReportDefinition.Sections[5];

        /// <summary>
        /// Index 6 is the last lookup, so the layout needs at least seven sections for every
        /// property to resolve.
        /// </summary>
        [global::System.ComponentModel.Browsable(false)]
        [global::System.ComponentModel.DesignerSerializationVisibilityAttribute(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::CrystalDecisions.CrystalReports.Engine.Section Section5 => ((global::CrystalDecisions.CrystalReports.Engine.ReportDocument)(this)).ReportDefinition.Sections[6];
    }
}
