/*
 * Looks up one user's objectSid in Active Directory and returns it as raw bytes, or null after
 * logging a warning if any step fails. GetSID builds an LDAP path to the Users container from the
 * controller name and the dotted domain, binds with the caller's credentials, and searches by user
 * principal name or SAM account name after passing the name through EscapeLdapFilter.
 */
using System;
using System.Management;
using System.DirectoryServices;

namespace IModule {
    class ActiveDirectoryHelper {
        public static byte[] GetSID(string dcname, string domain, string account, string password) {
            byte[] objectSid = null;

            DirectoryEntry entry = null;
            System.DirectoryServices.DirectorySearcher searcher = null;
            // Created outside the try so the catch block can log the path even when binding or
            // searching fails.
            System.Text.StringBuilder lDAPConnection = new System.Text.StringBuilder();
            try {
                //LDAPサーバ名
                lDAPConnection.AppendFormat("LDAP://{0}/CN=Users", dcname);
                //ドメイン部を分割
                string[] d = domain.Split('.');
                //ドメイン部をコネクションに追加
                foreach (string token in d) {
                    lDAPConnection.AppendFormat(",DC={0}", token);
                }

                entry = new System.DirectoryServices.DirectoryEntry(lDAPConnection.ToString(), account, password, AuthenticationTypes.ServerBind);
                searcher = new System.DirectoryServices.DirectorySearcher(entry);
                System.DirectoryServices.SearchResult result;

                //利用者名をキーワードにLDAP検索
                if (account.Contains("@")) {
                    searcher.Filter = String.Format("(&(objectClass=user)(userPrincipalName={0}))", EscapeLdapFilter(account));
                }
                else {
                    // An account without "@" must have the form "DOMAIN\name". Without a backslash
                    // there is no index 1, so the exception is caught below and null is returned.
                    string accountname = account.Split('\\')[1];
                    searcher.Filter = String.Format("(&(objectClass=user)(SAMAccountName={0}))", EscapeLdapFilter(accountname));
                }
                searcher.PropertiesToLoad.Add("cn");
                searcher.PropertiesToLoad.Add("objectSid");

                result = searcher.FindOne();

                // FindOne returns null when no user matches, so a missing account also ends in the
                // catch block with a null result.
                objectSid = (byte[])result.Properties["objectSid"][0];
            }
            catch (Exception e) {
                string className = typeof(ActiveDirectoryHelper).FullName;
                // Passed as insertion strings for event 1000. Only slots 5, 7 and 9 are filled.
                object[] args = new object[10];
                args[5] = e.Message;
                args[7] = EventMessage.GetMessage(className, 100);
                args[9] = lDAPConnection.ToString();

                Logger.Write(className,
                    EventLevel.Warning,
                    1000,
                    args);
            }
            finally {
                if (searcher != null) { searcher.Dispose(); }
                if (entry != null) { entry.Close(); }
            }

            return objectSid;
        }

        private static string EscapeLdapFilter(string value) {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (char c in value) {
                switch (c) {
                    // Escapes the characters that are special in LDAP filters as a backslash plus
                    // two hex digits, so "a*b" becomes "a\2ab" and cannot widen the search.
                    case '\\': sb.Append("\\5c"); break;
                    case '*': sb.Append("\\2a"); break;
                    case '(': sb.Append("\\28"); break;
                    case ')': sb.Append("\\29"); break;
                    case '\0': sb.Append("\\00"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }
    }
}
