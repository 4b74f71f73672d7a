/*
 * Holds the permission vocabulary: public static string keys naming each permission, an
 * event-class enum, a Flags enum whose eAllow bit marks a grant, and SPerm, a generic holder that
 * pairs a name and a type with a user key and a five-minute expiry. The class keeps no instance
 * state and runs no logic. SPerm's Expired property is its only computed member.
 */
using System;
using System.Data.Common;
using Devart.Data.MySql;
using VELRINIX.App;
using System.Xml.Serialization;

namespace VELRINIX
{
    #region Permissions
    /// <summary>
    /// All key fields are static and not readonly, so any code can reassign one at run time. Each
    /// value is the permission text itself.
    /// </summary>
    public class Permissions
    {
        /// <summary>
        /// The generics are open. N is the name's type (for example a key string below) and T its
        /// type value (for example EPermType), so one holder shape serves any pairing.
        /// </summary>
        public class SPerm<T, N>
        {
            public SPerm(N inName, T inType, PrimaryKey inUserKey)
            {
                mName = inName;
                mType = inType;
                // Expiry is fixed at construction, five minutes after creation. Nothing here
                // extends it, so a cached entry goes stale however often it is read.
                mExpires = DateTime.Now.AddMinutes(5);
                UserKey = inUserKey;
            }

            /// <summary>
            /// Name and Type are read-only to callers but protected, so a subclass can change them.
            /// </summary>
            protected N mName;
            public N Name { get { return mName; } }

            protected T mType;
            public T Type { get { return mType; } }

            protected DateTime mExpires;
            /// <summary>
            /// Uses &lt;=, so an entry counts as expired at the exact expiry instant. The clock is
            /// read on every access.
            /// </summary>
            public bool Expired { get { return mExpires <= DateTime.Now; } }

            /// <summary>
            /// Unlike Name and Type, UserKey has a public setter, so an entry can be moved to
            /// another user without resetting its expiry.
            /// </summary>
            public PrimaryKey UserKey { get; set; }
        }

        // ****** enums
        public enum EEventClass
        {
            eEmployee,
            eClient
        }

        /// <summary>
        /// Because of [Flags], values are meant to be combined and tested bitwise. HasFlag(eNone)
        /// is true for any value since eNone is zero, so test for eAllow instead.
        /// </summary>
        [Flags]
        public enum EPermType
        {
            eNone = 0x0000,
            /// <summary>
            /// eAllow is the only non-zero bit, so the possible values are eNone (0) and eAllow
            /// (1).
            /// </summary>
            eAllow = 0x0001
        }

        // ******** static permission strings   ********
        public static String kSuperuser = "SUPERUSER";		// Root access to all method
        /// <summary>
        /// The keys are upper-case phrases with spaces, and they are matched as exact text wherever
        /// they are used.
        /// </summary>
        public static String kLogin = "LOGIN";		// Allow Login
        public static String kPassword = "PASSWORD";	// Allow Password Changes

        // Class data
        public static String kManageUsers = "MANAGE USERS";
        /// <summary>
        /// The MANAGE group covers administration of users, doors, notifications, events and server
        /// settings. RECEIVE EVENTS is a separate key from MANAGE EVENTS.
        /// </summary>
        public static String kManageDoors = "MANAGE DOORS";
        public static String kManageNotifications = "MANAGE NOTIFICATIONS";
        public static String kManageEvents = "MANAGE EVENTS";
        public static String kReceiveEvents = "RECEIVE EVENTS";
        public static String kManageServerSettings = "MANAGE SERVER SETTINGS";

        // Company Definitions
        // Divisions
        public static String kDefine_Divisions = "DEFINE DIVISIONS";

        // Test suites
        public static String kDefine_TestSuites = "DEFINE TEST SUITES";

        // Licenses
        public static String kDefine_Licenses = "DEFINE LICENSES";

        // Skills
        public static String kDefine_Skills = "DEFINE SKILLS";

        // Address types
        public static String kDefine_AddrTypes = "DEFINE ADDRTYPES";

        // Employee receivables
        public static String kDefine_EmpReceivables = "DEFINE RECEIVABLES";

        // Firearms
        public static String kDefine_Firearms = "DEFINE FIREARMS";

        // Check list items
        public static String kDefine_CheckList = "DEFINE CHECKLIST";

        // Authorizations
        public static String kDefine_Authorizations = "DEFINE AUTHORIZATIONS";

        // Offenses
        public static String kDefine_Offenses = "DEFINE OFFENSES";

        // Incidents
        public static String kViewIncidentReports = "VIEW INCIDENT REPORTS";
        /// <summary>
        /// Viewing, creating and closing incident reports are three separate keys, so each right is
        /// granted on its own.
        /// </summary>
        public static String kCreateIncidentReports = "CREATE INCIDENT REPORTS";
        public static String kCloseIncidentReports = "CLOSE INCIDENT REPORTS";

        // Counsel Statements
        public static String kViewCounselStmts = "VIEW COUNSEL STATEMENTS";
        /// <summary>
        /// Counsel statements have six distinct keys: view, create, serve, close, hide and reopen.
        /// </summary>
        public static String kCreateCounselStmts = "CREATE COUNSEL STATEMENTS";
        public static String kServeCounselStmts = "SERVE COUNSEL STATEMENTS";
        public static String kCloseCounselStmts = "CLOSE COUNSEL STATEMENTS";
        public static String kHideCounselStmts = "HIDE COUNSEL STATEMENTS";
        public static String kReopenCounselStmts = "REOPEN COUNSEL STATEMENTS";

        // Employee stuff
        public static String kEmployee_View = "VIEW EMPLOYEES";
        /// <summary>
        /// Several field names differ from their text. kEmployee_Transfer is "SET DIVISION" and
        /// kEmployee_EEOC covers EEOC/AAP data, so search by value when tracing a grant.
        /// </summary>
        public static String kEmployee_Create = "CREATE EMPLOYEES";
        public static String kEmployee_Edit = "EDIT EMPLOYEES";
        public static String kEmployee_Status = "STATUS EMPLOYEES";
        public static String kEmployee_ForceRehire = "FORCE REHIRE";
        public static String kEmployee_SetRank = "SET RANK";
        public static String kEmployee_SetTitle = "SET TITLE";
        public static String kEmployee_Transfer = "SET DIVISION";
        public static String kEmployee_EEOC = "VIEW EEOC/AAP DATA";
        public static String kEmployee_NACHA = "PROCESS NACHA DATA";
        public static String kEmployee_RandomTests = "SCHEDULE RANDOM TESTS";
        public static String kEmployee_Restrictions = "EDIT EMP RESTRICTIONS";

        // applicants
        public static String kApplicants_View = "VIEW APPLICANTS";
        /// <summary>
        /// Applicants, contractors, clients, contracts and proposals each follow the same
        /// VIEW/CREATE/EDIT pattern. Applicants and contractors also have a STATUS key.
        /// </summary>
        public static String kApplicants_Create = "CREATE APPLICANTS";
        public static String kApplicants_Edit = "EDIT APPLICANTS";
        public static String kApplicants_Status = "STATUS APPLICANTS";

        // Contractors
        public static String kContractors_View = "VIEW CONTRACTORS";
        public static String kContractors_Create = "CREATE CONTRACTORS";
        public static String kContractors_Edit = "EDIT CONTRACTORS";
        public static String kContractors_Status = "STATUS CONTRACTORS";

        // Client stuff
        public static String kClient_View = "VIEW CLIENTS";
        public static String kClient_Create = "CREATE CLIENTS";
        public static String kClient_Edit = "EDIT CLIENTS";

        // Contract stuff
        public static String kContract_View = "VIEW CONTRACTS";
        public static String kContract_Create = "CREATE CONTRACTS";
        public static String kContract_Edit = "EDIT CONTRACTS";

        // Proposal stuff
        public static String kProposal_View = "VIEW PROPOSALS";
        public static String kProposal_Create = "CREATE PROPOSALS";
        public static String kProposal_Edit = "EDIT PROPOSALS";

        // Equipment stuff
        public static String kEquipment_View = "VIEW EQUIPMENT";
        /// <summary>
        /// Equipment has create, edit and lifecycle keys: check-in, check-out, dispose, receive,
        /// and vehicle maintenance and fuel records.
        /// </summary>
        public static String kEquipment_Create = "CREATE EQUIPMENT";
        public static String kEquipment_Edit = "EDIT EQUIPMENT";
        public static String kEquipment_CheckIn = "CHECKIN EQUIPMENT";
        public static String kEquipment_CheckOut = "CHECKOUT EQUIPMENT";
        public static String kEquipment_Dispose = "DISPOSE EQUIPMENT";
        public static String kEquipment_Receive = "RECEIVE EQUIPMENT";
        public static String kEquipment_VehMaint = "RECORD VEH MAINTENANCE";
        public static String kEquipment_VehFuel = "RECORD VEH FUEL";

        // Guardsman
        public static String kGuardsman = "VIEW GUARDSMAN";

        // Scheduling
        public static String kScheduling = "VIEW SCHEDULING";

        // PayRates
        public static string kPayrates = "EDIT PAYRATES";

        // View charges
        public static string kTests_ViewCharges = "VIEW CHARGES";

        // Unlock a test
        public static string kTests_UnlockTest = "UNLOCK TESTS";
        /// <summary>
        /// The tests keys cover viewing charges, unlocking tests and allowing pass-all, each
        /// granted separately.
        /// </summary>
        public static string kTests_AllowPassAll = "TESTS ALLOW PASSALL";

        // Background checks
        public static string kBackgroundChecks = "VIEW BACKGROUNDS";

        // Polygraphs
        public static string kPolygraphs = "VIEW POLYGRAPHS";                            // View the polygraph software

        /// <summary>
        /// These polygraph keys describe roles (examiner, clerk, reviewer, language staff) rather
        /// than screens, unlike kPolygraphs, which gates the software view.
        /// </summary>
        public static String kPolygraphExaminer = "POLYGRAPH EXAMINER";     // Can take polygraph exams

        public static String kEyeDetectClerk = "EYEDETECT CLERK";           // EyeDetect Clerk

        public static String kVerifEyeClerk = "VERIFEYE CLERK";             // VerifEye Clerk

        public static String kPolygraphClerk = "POLYGRAPH CLERK";           // Is a Polygraph Clerk

        public static String kPolygraphReviewer = "POLYGRAPH REVIEWER";     // Is a Polygraph reviewer

        public static String kPolygraphEnglish = "POLYGRAPH ENGLISH";       // Will be dated staff for english exams

        public static String kPolygraphSpanish = "POLYGRAPH SPANISH";       // Will be dated staff for spanish exams

        /// <summary>
        /// The value "POLYGRAPH ASSIGNED ONLY" differs from the field name's wording, as does
        /// "POLYGRAPH ASSIGNED SCH" below.
        /// </summary>
        public static string kPolygraphAssignedExams = "POLYGRAPH ASSIGNED ONLY";     // Only can create my assinged outline

        public static string kPolygraphAssignedSchd = "POLYGRAPH ASSIGNED SCH";

        // Call center
        public static string kCallCenter = "VIEW CALLCENTER";

        // Academy
        public static string kAcademy = "VIEW ACADEMY";

        // Bugtracker
        public static string kBugTracker = "VIEW BUGTRACKER";

        // Accounting
        public static String kAccounting = "ACCOUNTING";

        // Documents
        public static String kDocs_General = "DOCUMENTS GENERAL";

        // User Definitions
        public static string kAccessGroups = "GROUPS";

        // Examiner Assistant Setup
        public static string kAccessExaminerAsst = "EXAMINER ASSISTANT";

        // Payment requirements
        public static string kBypassPaymentReq = "BYPASS PAYMENT REQ";

        // Bypass Checkin
        public static string kBypassCheckIn = "BYPASS CHECKIN";

        // Void exams
        public static string kVoidExams = "VOID EXAMS";
    }

    #endregion // Permissions
}
