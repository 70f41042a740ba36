/*
 * Collects the listener's settings and fixed values in one static class. Most settings are read
 * from environment variables the first time their getter runs and then cached in a private field.
 * A sentinel (null, -1 or TimeSpan.Zero) marks a value as not read yet, and a fixed default is
 * used when the variable is missing or cannot be parsed. The Aloha paths are built from LOCALDIR,
 * and DOB reads ALOHA.INI through AlohaIniPath. The remaining members are plain numeric ids,
 * status texts and amounts shared with the rest of the program.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;

namespace AlohaSatelliteListener
{
    internal static class Constants {
        /// <summary>
        /// Nullable flags: null means the environment variable has not been read yet; once set, the
        /// cached value is returned and the variable is not read again.
        /// </summary>
        private static bool? isDevelopmentEnvironment;
        /// <summary>
        /// Cached DOB from ALOHA.INI. It stays null when the file or the line is missing, so those
        /// cases are retried on every read.
        /// </summary>
        private static string dob;
        private static string customTerminalApiHost;
        private static bool? debugLog4Net;
        private static bool? debugHeartbeats;
        private static bool? ovSinglePayment;
        private static bool? ovCancelAndResend;

        internal static int MyTermId
        {
            get {
                // -1 is the not-yet-read sentinel from the field's declaration. int.TryParse
                // writes 0 when TERM is unset or not an integer, so such a terminal reads as 0 and
                // is not parsed again.
                if (myTermId == -1) {
                    int.TryParse(Environment.GetEnvironmentVariable("TERM"), out myTermId); 
                }
                return myTermId;
            }
        }

        internal const string LICENSE = "YOUR_ALOHA_LICENSE_KEY";
        internal static bool IsDevelopmentEnvironment {
            get {
                if (!isDevelopmentEnvironment.HasValue) {
                    try {
                        // bool.Parse accepts only "true" or "false" (any case, surrounding
                        // whitespace allowed). An unset variable or any other text throws and
                        // falls through to false.
                        isDevelopmentEnvironment = bool.Parse(Environment.GetEnvironmentVariable("SELLEMEX_DEV"));
                    } catch {
                        isDevelopmentEnvironment = false;
                    }
                }
                return isDevelopmentEnvironment.Value;
            }
        }

        /// <summary>
        /// Returns the first machine-level variable that is set, checking TMPDIR, then TEMP, then
        /// TMP. User-level and process-level values are ignored on Windows; elsewhere there is no
        /// machine level, so the process's values are read.
        /// </summary>
        internal static string SystemTempDir()
        {
            try {
                var tempEnvVariableNames = new List<string>(new[]{ "TMPDIR", "TEMP", "TMP" });
                Func<string, string> getEnvVariable = varName => {
                    try {
                        return Environment.OSVersion.Platform == PlatformID.Win32NT
                            ? Environment.GetEnvironmentVariable(varName, EnvironmentVariableTarget.Machine)
                            : Environment.GetEnvironmentVariable(varName);
                    } catch {
                        return null;
                    }
                };
                // Select is lazy, so First stops at the first non-null value and later variables
                // are not read. When all three are null, First throws InvalidOperationException,
                // which is logged and rethrown to the caller.
                var valuesOrNull = tempEnvVariableNames.Select(getEnvVariable);
                return valuesOrNull.First(value => value != null);
            } catch (Exception ex) {
                logger.Error("Cannot get system temp dir", ex);
                throw;
            }
        }

        internal static string AlohaIniPath
        {
            get {
                try {
                    // An unset LOCALDIR makes Path.Combine throw, and the catch turns that into a
                    // null path, which callers such as DOB must handle.
                    string data = Path.Combine(Environment.GetEnvironmentVariable("LOCALDIR"), "DATA");
                    return Path.Combine(data, "ALOHA.INI");
                } catch (Exception ex) {
                    logger.Error("Error in finding Aloha.ini path", ex);
                    return null;
                }
            }
        }

        internal static string AlohaBinDir
        {
            get {
                try {
                    return Path.Combine(Environment.GetEnvironmentVariable("LOCALDIR"), "BIN");
                } catch (Exception ex) {
                    logger.Error("Error in finding Aloha BIN dir", ex);
                    return null;
                }
            }
        }

        private static string parseRawDob (string rawDob)
        {
            int junk;
            // Split() with no arguments splits on whitespace, and only tokens that parse as
            // integers are kept. Separators like '/' leave one unparsable token, so the result is
            // null.
            var components = new List<string>(rawDob.Split()).FindAll(s => int.TryParse(s, out junk)).ToArray();
            if (components.Length != 3) {
                return null;
            }
            // The third number is moved in front of the first two, with no padding. For example,
            // "12 34 5678" becomes "56781234" and "1 2 5678" becomes "567812".
            return components[2] + components[0] + components[1];
        }

        internal static string DOB
        {
            get {
                if (dob == null) {
                    String[] lines;
                    try {
                        // A null AlohaIniPath or an unreadable file returns null without caching,
                        // so the next access tries the file again.
                        lines = File.ReadAllLines(AlohaIniPath);
                    }
                    catch
                    {
                        return null;
                    }
                    // Only the first line starting with DOB= counts. When there is no such line,
                    // or its value does not hold exactly three numbers, dob stays null.
                    var rawDob = lines.Where(line => line.StartsWith("DOB=")).Select(line => line.Replace("DOB=", "")).FirstOrDefault();
                    dob = rawDob == null ? null : parseRawDob(rawDob);
                }
                return dob;
            }
        }

        internal static string CustomTerminalApiHost
        {
            get {
                // An unset variable leaves the field null, so the environment is read again on
                // each access until a value appears.
                if (customTerminalApiHost == null) {
                    try {
                        customTerminalApiHost = Environment.GetEnvironmentVariable("SELLEMEX_TERMINAL_API_HOST");
                    } catch {}
                }
                return customTerminalApiHost;
            }
        }

        internal static TimeSpan HttpTimeout
        {
            get {
                // TimeSpan.Zero is the not-read sentinel. A value such as "2500" gives 2.5
                // seconds, while an unset or non-numeric value falls back to 5 seconds. A
                // configured 0 leaves the sentinel in place, so the variable is parsed again on
                // every access.
                if (httpTimeout == TimeSpan.Zero) {
                    try {
                        httpTimeout = TimeSpan.FromMilliseconds(double.Parse(Environment.GetEnvironmentVariable("SELLEMEX_HTTP_TIMEOUT_MS")));
                    } catch {
                        logger.Debug("Unable to populate HttpTimeout from environment variable, defaulting to 5 seconds");
                        httpTimeout = TimeSpan.FromSeconds(5);
                    }
                }
                return httpTimeout;
            }
        }

        internal static bool DebugLog4Net
        {
            get {
                if (!debugLog4Net.HasValue) {
                    try {
                        debugLog4Net = bool.Parse(Environment.GetEnvironmentVariable("SELLEMEX_LOG4NET_DEBUG"));
                    } catch {
                        debugLog4Net = false;
                    }
                }
                return debugLog4Net.Value;
            }
        }

        internal static bool DebugHeartbeats
        {
            get {
                if (!debugHeartbeats.HasValue) {
                    try {
                        debugHeartbeats = bool.Parse(Environment.GetEnvironmentVariable("SELLEMEX_HEARTBEAT_DEBUG"));
                    } catch {
                        debugHeartbeats = false;
                    }
                }
                return debugHeartbeats.Value;
            }
        }
            
        internal static bool OvSinglePayment
        {
            get {
                if (!ovSinglePayment.HasValue) {
                    try {
                        ovSinglePayment = bool.Parse(Environment.GetEnvironmentVariable("SELLEMEX_SPC_SINGLE_PMT"));
                    } catch {
                        // Unlike the other flags, this one defaults to true when the variable is
                        // missing or is not a valid boolean.
                        ovSinglePayment = true;
                    }
                }
                return ovSinglePayment.Value;
            }
        }

        internal static bool OvCancelAndResend
        {
            get {
                if (!ovCancelAndResend.HasValue) {
                    try {
                        ovCancelAndResend = bool.Parse(Environment.GetEnvironmentVariable("SELLEMEX_CANCEL_AND_RESEND"));
                    } catch {
                        ovCancelAndResend = false;
                    }
                }
                return ovCancelAndResend.Value;
            }
        }

        /// <summary>
        /// Static initializers run in declaration order, but the getters above use logger only when
        /// they are called, and by then it is set.
        /// </summary>
        private static ILog logger = LogManager.GetLogger(typeof(Constants));

        /// <summary>
        /// Numeric ids used with the Aloha interop. ALOHA_INTERNAL_LOCALSTATE, for one, is passed
        /// to GetEnum in QsStrategy to read the current table.
        /// </summary>
        internal static readonly int ALOHA_FILE_TENDERS = 32;
        internal static readonly int ALOHA_INTERNAL_CHECKS = 540;
        internal static readonly int ALOHA_INTERNAL_CHECKS_ENTRIES = 542;
        internal static readonly int ALOHA_INTERNAL_CHECKS_PAYMENTS = 543;
        internal static readonly int ALOHA_INTERNAL_CHECKS_PROMOS = 544;
        internal static readonly int ALOHA_INTERNAL_CHECKS_COMPS = 545;
        internal static readonly int ALOHA_INTERNAL_EMPLOYEES = 500;
        internal static readonly int ALOHA_INTERNAL_PAYMENTS = 600;
        internal static readonly int ALOHA_INTERNAL_TABLES = 520;
        internal static readonly int ALOHA_INTERNAL_TABLES_CHECKS = 526;
        internal static readonly int ALOHA_INTERNAL_TABLES_OWNER_EMP = 521;
        internal static readonly int ALOHA_INTERNAL_QUEUES = 640;
        internal static readonly int ALOHA_INTERNAL_QUEUES_TAIL_ORDER = 642;
        internal static readonly int ALOHA_INTERNAL_LOCALSTATE = 720;
        internal static readonly int ALOHA_INTERNAL_LOCALSTATE_CUR_QUEUE = 730;

        internal static readonly string CHECK_CLOSED_ERROR = "CHECK ALREADY CLOSED";
        internal static readonly string PAYMENT_NOT_FOUND_ERROR = "PAYMENT NOT FOUND";
        internal static readonly string CHECK_PAID_ERROR = "CHECK ALREADY PAID";
        internal static readonly string CHECK_HAS_PAYMENT_IN_FLIGHT_ERROR = "OTHER PMT IN PROGRESS";
        /// <summary>
        /// These texts repeat the labels that Overlay pairs with each PmtStatus, and several
        /// statuses share one text, such as "Received" and "Applying".
        /// </summary>
        internal static readonly string PMT_STATUS_MSG_COMPLETED_NOT_APPROVED = "Declined";
        internal static readonly string PMT_STATUS_MSG_COMPLETED_ERROR = "Error";
        internal static readonly string PMT_STATUS_MSG_COMPLETED = "Approved";
        internal static readonly string PMT_STATUS_MSG_INTERNAL_ERROR = "Error";
        internal static readonly string PMT_STATUS_MSG_NOT_APPROVED = "Received";
        internal static readonly string PMT_STATUS_MSG_NOT_APPROVED_LOCKED = "Applying";
        internal static readonly string PMT_STATUS_MSG_APPROVED = "Received";
        internal static readonly string PMT_STATUS_MSG_APPROVED_LOCKED = "Applying";
        internal static readonly string PMT_STATUS_MSG_APPROVED_QUEUED = "Applying";
        internal static readonly string PMT_STATUS_MSG_WEBHOOK_SENT = "Waiting";
        internal static readonly string PMT_STATUS_MSG_PAYMENT_INSTRUCTION = "Please proceed to take payment";
        internal static readonly string PMT_STATUS_MSG_NEW = "Sending";
        internal static readonly string INTERCEPTOR_VERSION = "1.0.4";
        internal static readonly string PRINT_ERROR_TAG = "PRINT_ERROR:";
        internal static readonly string PRINT_ERROR_GENERIC_MSG = "Unexpected error printing receipt.";

        /// <summary>
        /// Sentinels for MyTermId and HttpTimeout. Their initializers run when the class is first
        /// used, before any getter reads them.
        /// </summary>
        private static int myTermId = -1;
        private static TimeSpan httpTimeout = TimeSpan.Zero;

         // A weird amount to ensure that the Aloha system notices that a payment has been added/modified/deleted.
        internal static int CancelPaymentAmount = -99999;
        /// <summary>
        /// A second marker amount, one above CancelPaymentAmount.
        /// </summary>
        internal static int PrintPaymentAmount = -99998;

        /// <summary>
        /// Retry count and delay in seconds for webhooks that are not payments. These are plain
        /// mutable statics and are not read from the environment.
        /// </summary>
        internal static int NonPaymentWebhookRetries = 2;
        internal static int NonPaymentWebhookRetrySecs = 2;

    }
}
