/*
 * Picks which registered verbs apply to a JSON array of selected objects and a JSON flags object,
 * and returns them as a JSON array. Each object is sorted into a DocType from its isEmail, name
 * and isFolder fields. A verb is kept only if its display name is set, it fits the selection size,
 * one of its flags is set, and it accepts every object's DocType. Verbs must be registered through
 * AddVerb before GetVerbs or GetVerb can return them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CoreShared2013
{
    public class VerbProvider
    {
        List<Verb> m_verbList = new List<Verb>();

        /// <summary>
        /// Returns true only when every object's DocType is listed in verb.DocTypes, and stops at
        /// the first object that fails. An empty objs returns true, because canDo starts as true.
        /// </summary>
        private bool CanVerbHandleObjs(dynamic objs, Verb verb)
        {
            bool canDo = true;
            
            foreach(dynamic obj in objs)
            {
                dynamic jObject = JsonConvert.DeserializeObject(obj.ToString());
                DocType type = DocType.OTHER_DOC;

                dynamic isEmail = jObject.isEmail.Value;

                // An email whose name lacks ".msg" falls through to the folder check, so a
                // non-folder email stays OTHER_DOC.
                if (isEmail && jObject.name.Value.Contains(".msg"))
                {
                    type = DocType.OUTLOOK_MAIL;
                }
                else if (jObject.isFolder.Value)
                {
                    type = DocType.FOLDER;
                }

                bool computeOptionEnabled = false;
                foreach (DocType dt in verb.DocTypes)
                {
                    if (dt == type)
                    {
                        computeOptionEnabled = true;
                    }
                }
                canDo = computeOptionEnabled;
                if (canDo == false)
                {
                    break;
                }
            }

            return canDo;
        }
        /// <summary>
        /// Passes when any flag named in verb.Flags exists in flags and is nonzero, with a bool
        /// true counting as 1. A value that cannot be cast to long stays 0 and does not pass. An
        /// empty Flags list returns false.
        /// </summary>
        private bool CheckVerbFlags(dynamic flags, Verb verb)
        {
            bool passedFlags = false;
            foreach (string flag in verb.Flags)
            {
                dynamic val = flags[flag];
                if(val != null)
                {
                    long compare = 0;

                    if (val.Value.GetType() == typeof(bool))
                    {
                        compare = (true == val.Value ? 1 : 0);
                    }
                    else
                    {
                        try
                        {
                            compare = (long)val.Value;
                        }
                        catch (Exception)
                        {
                        }
                    }

                    if (0 != compare)
                    {
                        passedFlags = true;
                        break;
                    }
                }
            }
            return passedFlags;
        }

        public Control Ctrl { get; set; }

        /// <summary>
        /// An empty selection returns "", not "[]". For example, with two selected objects, a verb
        /// whose AllowMultiple is false is skipped.
        /// </summary>
        public string GetVerbs(string selectedObjs, string verbFlags)
        {
            List<Verb> verbs = new List<Verb>();
            dynamic objs = JsonConvert.DeserializeObject(selectedObjs);
            dynamic flags = JsonConvert.DeserializeObject(verbFlags);
            int count = objs.Count;
            if(count == 0)
            {
                return "";
            }
            foreach(Verb verb in m_verbList)
            {
                if(verb.DisplayName != null && verb.DisplayName.Length != 0)
                {
                    if (verb.AllowMultiple || count <= 1)
                    {
                        // A null Flags list skips the flag test, but an empty list rejects the
                        // verb. The flag test runs before the per-object type test.
                        if ((null == verb.Flags || CheckVerbFlags(flags, verb)) && CanVerbHandleObjs(objs, verb))
                        {
                            verbs.Add(verb);
                        }
                    }
                }
            }
            return JsonConvert.SerializeObject(verbs);
        }

        /// <summary>
        /// Uses an ordinal, case-sensitive match on ID and returns "" if no verb matches.
        /// </summary>
        public string GetVerb(string verbId)
        {
            string ret = "";
            foreach (Verb verb in m_verbList)
            {
                if (String.Equals(verb.ID, verbId))
                {
                    ret = JsonConvert.SerializeObject(verb);
                    break;
                }
            }
            return ret;
        }

        public virtual async Task<bool> DoVerbAsync(string verbID, string selectedObjs) 
        {
            bool ret = true;

            ret = false;
            return ret;
        }

        /// <summary>
        /// Verbs come back from GetVerbs in the order they were added. Duplicates are not checked.
        /// </summary>
        public void AddVerb(Verb verb)
        {
            m_verbList.Add(verb);
        }
    }
}
