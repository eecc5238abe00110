/*
 * Maps and unmaps Windows network shares by running net.exe use in a hidden process and reading
 * its error output, decoded with the OEM code page of the system default locale. Mapping retries
 * up to five times while net.exe reports the multiple-connection error. After a permission error,
 * it retries once with the share's host name prefixed to a user name that has no domain. A nonzero
 * exit code ends either operation with an InvalidOperationException carrying the error text.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Net.Tortevik.Destination.Network
{
    /// <summary>
    /// Represents network drive mapping utils.
    /// </summary>
    public static class NetworkDrive
    {
        /// <summary>
        /// Supplies the system locale whose OEM code page is used to decode the console output of
        /// net.exe.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = false)]
        static extern int GetSystemDefaultLCID();

        /// <summary>
        /// Both codes are searched for as text anywhere in net.exe's error output.
        /// </summary>
        private const int PermissionErrorCode = 5;
        private const int MultiConnectionErrorCode = 1219;
        /// <summary>
        /// Milliseconds to wait between mapping attempts.
        /// </summary>
        private const int AttemptsPause = 1000;
        private const string NetCommand = "net.exe";
        
        /// <summary>
        /// Mapos shared folder.
        /// </summary>
        /// <param name="path">Path.</param>
        /// <param name="userName">Username.</param>
        /// <param name="password">Password.</param>
        public static void MapSharedFolder(
            string path,
            string userName,
            string password)
        {
            // An empty drive name leaves the drive slot of the command empty, so the share is
            // connected without a drive letter.
            MapSharedFolder(string.Empty, path, userName, password);
        }

        /// <summary>
        /// Mapos shared folder.
        /// </summary>
        /// <param name="localDrive">Local drive name to map.</param>
        /// <param name="path">Path.</param>
        /// <param name="userName">Username.</param>
        /// <param name="password">Password.</param>
        public static void MapSharedFolder(
            string localDrive, 
            string path, 
            string userName,
            string password)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            // Fix null pointer exception
            if (userName == null)
            {
                // Null credentials become empty: an empty user name drops the /user argument
                // entirely, and an empty password is passed as an empty argument.
                userName = string.Empty;
            }

            if (password == null)
            {
                password = string.Empty;
            }

            // net.exe writes in the OEM code page, so both redirected streams are decoded with the
            // one that belongs to the system locale.
            int systemLcid = GetSystemDefaultLCID();
            var cultureInfo = CultureInfo.GetCultureInfo(systemLcid);
            int oemCodePage = cultureInfo.TextInfo.OEMCodePage;

            // Command fromat: net use x: \\fileserver\something /user:username password
            var drive = localDrive == null 
                ? string.Empty
                : (localDrive.Length > 0 && localDrive.EndsWith(":") == false
                    ? localDrive + ":"
                    : localDrive);

            // The drive name x becomes x:, x: is kept, and null stays empty. The user switch is
            // quoted as a whole, so /user:a b is wrapped in quotes; quoting only happens when the
            // value has a space, tab or quote.
            var userArgument = string.IsNullOrEmpty(userName)
                ? string.Empty
                : QuoteArgument(string.Format(@"/user:{0}", userName));

            // For drive x, path \\srv\share, user user1 and password pw1, the arguments become:
            // use x: \\srv\share /user:user1 pw1 /persistent:no.
            var arguments = string.Format(
                "use {0} {1} {2} {3} /persistent:no",
                QuoteArgument(drive),
                QuoteArgument(path),
                userArgument,
                QuoteArgument(password));

            // Shell execution is turned off because redirecting the streams requires it; no
            // console window is shown.
            var processStartInfo = new ProcessStartInfo
                {
                    FileName = NetCommand,
                    Arguments = arguments,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    StandardOutputEncoding = Encoding.GetEncoding(oemCodePage),
                    StandardErrorEncoding = Encoding.GetEncoding(oemCodePage)
                };

            var mapProc = new Process { StartInfo = processStartInfo };
            
            var errorLog = string.Empty;
            var attempts = 0;
            // The same Process object is started again on each attempt. Stderr is read to the end
            // before waiting for exit, and errorLog keeps only the last attempt's text.
            var mountAction = new Action(() =>
                {
                    mapProc.Start();
                    errorLog = mapProc.StandardError.ReadToEnd();
                    mapProc.WaitForExit();

                    attempts++;
                });
            var checkMountAction = new Func<bool>(() =>
                {
                    // With no attempt made yet the check answers true, which forces the first run.
                    if (attempts == 0)
                    {
                        return true;
                    }

                    // A retry follows only when net.exe exits with 2, the error text mentions 1219
                    // and fewer than five attempts were made, so net.exe runs at most five times.
                    return mapProc.ExitCode == 2 
                        && errorLog.Contains(MultiConnectionErrorCode.ToString(CultureInfo.InvariantCulture))
                        && attempts < 5;
                });
            RunAction(
                mountAction,
                checkMountAction,
                null,
                AttemptsPause);

            var exitCode = mapProc.ExitCode;
            mapProc.Dispose();

            if (exitCode == 2 && string.IsNullOrEmpty(errorLog) == false)
            {
                if (errorLog.Contains(PermissionErrorCode.ToString(CultureInfo.InvariantCulture))
                    && IsUserNameContainsDomain(userName) == false)
                {
                    // Try again with domain from path.
                    string domain = GetHostNameFromUnc(path);
                    if (string.IsNullOrEmpty(domain) == false)
                    {
                        string userNameWithDomain = CombineUserName(
                            domain,
                            userName);
                        MapSharedFolder(
                            localDrive,
                            path,
                            userNameWithDomain,
                            password);
                        return;
                    }
                }
            }

            // Any other failure, including exit code 2 without usable error text, is thrown with
            // the captured error text as the message.
            if (exitCode != 0)
            {
                throw new InvalidOperationException(errorLog);
            }
        }

        private static bool IsUserNameContainsDomain(string userName)
        {
            if (string.IsNullOrEmpty(userName))
            {
                return false;
            }

            return userName.Contains(@"\") || userName.Contains(@"@");
        }

        private static string CombineUserName(string domain, string userName)
        {
            return string.Format(@"{0}\{1}", domain, userName);
        }

        private static string GetHostNameFromUnc(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }

            if (path.StartsWith(@"\\") == false)
            {
                return string.Empty;
            }

            // \\srv\share\dir splits into "", "", "srv", "share", "dir", so the host is srv; a
            // path made only of backslashes yields null, which the caller treats as no host.
            string[] items = path.Split(new[] {'\\'});
            return items.FirstOrDefault(x => string.IsNullOrEmpty(x) == false);
        }

        /// <summary>
        /// Unmounts network drive.
        /// </summary>
        /// <param name="name">Drive name to unmount.</param>
	    public static void UnmapDrive(string name)
	    {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            // Unmapping runs net.exe once, with no retries, and decodes its output the same way as
            // mapping.
            int systemLcid = GetSystemDefaultLCID();
            var cultureInfo = CultureInfo.GetCultureInfo(systemLcid);
            int oemCodePage = cultureInfo.TextInfo.OEMCodePage;

            // Command fromat: net use x: /delete                        
            var arguments = string.Format("use {0} /delete", QuoteArgument(name));
            var processStartInfo = new ProcessStartInfo
                {
                    FileName = NetCommand,
                    Arguments = arguments,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    StandardOutputEncoding = Encoding.GetEncoding(oemCodePage),
                    StandardErrorEncoding = Encoding.GetEncoding(oemCodePage)
                };
            
            var unmapProc = new Process { StartInfo = processStartInfo };
            unmapProc.Start();
            var errorLog = unmapProc.StandardError.ReadToEnd();
            unmapProc.WaitForExit();

            var exitCode = unmapProc.ExitCode;
            unmapProc.Dispose();
            if (exitCode != 0)
            {
                throw new InvalidOperationException(errorLog);
            }
	    }

        private static string QuoteArgument(string value)
        {
            // Values without a space, tab or quote are returned as they are, and null becomes
            // empty. Other values are wrapped in quotes following the usual Windows argument
            // rules.
            if (string.IsNullOrEmpty(value) || value.IndexOfAny(new[] {' ', '\t', '"'}) < 0)
            {
                return value ?? string.Empty;
            }

            var builder = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }

                // Backslashes before a quote are doubled, plus one more to escape the quote
                // itself; anywhere else they are copied as counted. Example: the input a,
                // backslash, quote, b comes out as "a\\\"b" including the outer quotes.
                builder.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                builder.Append(c);
                backslashes = 0;
            }

            // Trailing backslashes are doubled so the closing quote is not escaped: c:\my dir\
            // becomes "c:\my dir\\".
            builder.Append('\\', backslashes * 2);
            builder.Append('"');
            return builder.ToString();
        }

        private static void RunAction(
            Action action, 
            Func<bool> checkRun,
            Action afterSleep,
            int pause)
        {
            // The check runs before each action, so an initial false skips the action entirely.
            // The pause and afterSleep happen only between runs, never after the last one.
            bool result = checkRun();
            while (result)
            {
                action();

                result = checkRun();
                if (result)
                {
                    Thread.Sleep(pause);
                    if (afterSleep != null)
                    {
                        afterSleep();
                    }
                }
            }
        }
    }
}
