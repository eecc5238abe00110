/*
 * Builds one readable message from an exception and all its inner exceptions, as an extension
 * method. Levels are joined with " > ", and each DestinationException has its code put in front.
 * SqlException and UnauthorizedAccessException get extra detail: the server name, or the current
 * Windows user. For one SQL error number it also adds the account the SQL Server service runs as,
 * fetched by a WMI query.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Management;
using System.Text;
using Net.Tortevik.Destination.Core;

namespace Net.Tortevik.Destination.Utils
{
    public static class ExceptionTool
    {
        /// <summary>
        /// Looked up by exact runtime type, so types not listed, subclasses of these included, fall
        /// back to Exception.Message.
        /// </summary>
        private static readonly Dictionary<Type, Func<Exception, string>> MessageGetters = new Dictionary<Type, Func<Exception, string>>
            {
                {typeof (SqlException), GetSqlServerExceptionMessage},
                {typeof (UnauthorizedAccessException), GetUnauthorizedAccessMessage},
            };

        public static string GetFullMessage(this Exception exception)
        {
            var message = new StringBuilder();
            // Walks from outermost to innermost; e.g. a DestinationException with code 12 wrapping
            // an IOException gives "\"SBFDS12\": outer text > inner text".
            for (var innerException = exception; innerException != null; innerException = innerException.InnerException)
            {
                if (message.Length > 0)
                {
                    message.Append(" > ");
                }

                var destinationException = innerException as DestinationException;
                if (destinationException != null)
                {
                    message.Append(string.Format("\"SBFDS{0}\": ", destinationException.Code));
                }

                message.Append(GetMessage(innerException));
            }
            return message.ToString();
        }

        private static string GetMessage(Exception exception)
        {
            Func<Exception, string> getter;
            return MessageGetters.TryGetValue(exception.GetType(), out getter) 
                ? getter(exception) 
                : exception.Message;
        }

        private static string GetSqlServerExceptionMessage(Exception exception)
        {
            // Falls back to the plain message if given any other type, although the dictionary
            // routes only SqlException here.
            var sqlException = exception as SqlException;
            if (sqlException == null)
            {
                return exception.Message;
            }

            var message = string.Format("{0}\r\nSQL Server: \"{1}\".", sqlException.Message, sqlException.Server);
            // The service account is looked up only for this error number, because the lookup
            // costs a WMI query to the server's machine.
            if (sqlException.Number == 3201)
            {
                string user = GetSqlInstanceUser(sqlException.Server);
                message += string.Format(" User: {0}.", user);
            }

            return message;
        }

        private static string GetUnauthorizedAccessMessage(Exception exception)
        {
            return string.Format(
                "Access denied for user \"{0}\". {1}",
                GetFullUserName(),
                exception.Message);
        }

        private static string GetFullUserName()
        {
            return string.IsNullOrEmpty(Environment.UserDomainName)
                ? Environment.UserName
                : string.Format(@"{0}\{1}", Environment.UserDomainName, Environment.UserName);
        }

        private static string GetSqlInstanceUser(string serverName)
        {
            if (string.IsNullOrEmpty(serverName))
            {
                return string.Empty;
            }

            // E.g. "HOST\INST" gives machine HOST and service "MSSQL$INST", while "HOST" alone
            // gives service "MSSQLSERVER".
            string[] nameParts = serverName.Split('\\');
            // A name without a backslash is the default instance on that machine.
            string machineName = nameParts[0];
            string instanceName = nameParts.Length > 1 ? nameParts[1] : ".";
            string serviceName = instanceName == "." ? "MSSQLSERVER" : string.Format("MSSQL${0}", instanceName);
            string user = string.Empty;
            // The WMI namespace on the server's machine, so for a remote server the query goes
            // over the network.
            string scope = string.Format(@"\\{0}\{1}", machineName, @"root\cimv2");
            string queryString = string.Format("select name, startname from Win32_Service where name = '{0}'", serviceName.Replace("'", "\\'"));
            try
            {
                using (var searcher = new ManagementObjectSearcher(scope, queryString))
                {
                    using (ManagementObjectCollection records = searcher.Get())
                    foreach (ManagementBaseObject record in records)
                    {
                        object startName = record["startname"];
                        user = startName != null ? startName.ToString() : string.Empty;
                        record.Dispose();
                        // Only the first matching service record is read.
                        break;
                    }
                }
            }
            catch (Exception exception)
            {
                // A failed lookup is reported inside the message text instead of being thrown, so
                // building the message carries on.
                user = string.Format("<cannot retrieve: {0}>", exception.Message);
            }

            return user;
        }
    }
}
