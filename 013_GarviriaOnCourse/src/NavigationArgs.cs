/*
 * Holds the details of one navigation request: target, flags, caller state, optional post data and
 * headers. Each constructor fills a growing prefix of these fields, and public setters allow later
 * changes. By default, target and headers are empty strings, post data and state are null, and
 * flags are None.
 */
using System;

namespace Garviria.OnCourse {
    public class NavigationArgs {
        string fHeaders = string.Empty;
        byte[] fPostData = null;
        /// <summary>
        /// This one shared instance is handed to every caller that uses Empty. Because the setters
        /// are public, a change made through Empty is seen by all of them.
        /// </summary>
        public static NavigationArgs Empty = new NavigationArgs();
        string fTarget = "";
        object fState = null;
        NavigationFlags fFlags = NavigationFlags.None;

        public NavigationArgs() {
            
        }
        public NavigationArgs(string target) {
            fTarget = target;
        }
        public NavigationArgs(string target, NavigationFlags flags) {
            fTarget = target;
            fFlags = flags;
        }
        public NavigationArgs(string target, NavigationFlags flags, object state) {
            fTarget = target;
            fState = state;
            fFlags = flags;
        }
        public NavigationArgs(string target, NavigationFlags flags, object state, byte[] postData, string headers) {
            fTarget = target;
            fState = state;
            fFlags = flags;
            fPostData = postData;
            // Unlike the default, this can leave Headers null when the caller passes null.
            fHeaders = headers;
        }

        public string Headers {
            set {
                fHeaders = value;
            }
            get {
                return fHeaders;
            }
        }
        public byte[] PostData {
            set {
                fPostData = value;
            }
            get {
                return fPostData;
            }
        }
        public string Target {
            set {
                fTarget = value;
            }
            get {
                return fTarget;
            }
        }
        public object State {
            set {
                fState = value;
            }
            get {
                return fState;
            }
        }
        public NavigationFlags Flags {
            set {
                fFlags = value;
            }
            get {
                return fFlags;
            }
        }
    }
}
