/*
 * Holds one activity's run-time tracking data as a table of named string values and serves the
 * learning-content API on top of it. InitializeData fills fComponents with the fixed elements and
 * seeds objectives from the activity's sequencing data. Each Get or Set call checks the session
 * state, maps older dotted names to newer ones, and routes collection names to handlers that add
 * slots on demand before values are type-checked and stored. Initialize must come first and
 * Terminate last; Terminate folds session time into total time and hands any stored navigation
 * request to the player. Save and Load write and read the non-default values as XML.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Security.Principal;

namespace Garviria.OnCourse.Scorm
{
    /// <summary>
    /// Marked COM-visible so COM clients can call the public API members. Each API method reports
    /// failure through its string result and fLastError rather than by throwing.
    /// </summary>
    [ComVisible(true)]
    public class DataModel : System.ICloneable
    {
        /// <summary>
        /// Writes one trace line; the main API methods call it on entry with their name and
        /// arguments.
        /// </summary>
        private void Log(string message)
        {
            // Trace.WriteLineIf evaluates its arguments before testing the switch, so the
            // timestamp and message are formatted on every call. Output appears only when
            // sTraceSwitch is at Info level or above, under the category "SCORM Data Model".
            Trace.WriteLineIf(
                sTraceSwitch.TraceInfo,
                string.Format(
                    CultureInfo.InvariantCulture,
                    "{0} - {1}",
                    DateTime.Now.ToString("h:mm:ss.ff", CultureInfo.InvariantCulture),
                    message),
                "SCORM Data Model");
        }

        /// <summary>
        /// The activity whose item and sequencing data seed the table in InitializeData, and which
        /// Terminate marks suspended when cmi.exit is "suspend". It must not be null when
        /// InitializeData runs, because its Item is dereferenced there.
        /// </summary>
        internal Activity fActivity = null;
        /// <summary>
        /// Used only to reach the manifest schema version in Is133 and to ask CanChoose when
        /// content queries a choice request. It may be null: Is133 is then false and choice
        /// validity reads "unknown".
        /// </summary>
        private Sequence fSequencer = null;
        /// <summary>
        /// Receives the navigation and close requests from Terminate and answers continue/previous
        /// validity queries. Every use checks it for null first.
        /// </summary>
        private IScormPlayer fPlayer = null;
        /// <summary>
        /// Set to true by LMSInitialize and never set back to false in this class. When true, names
        /// pass through ConvertScorm12Name, durations and timestamps use the hh:mm:ss form, the
        /// extra words "browsed" and "wrong" are accepted, and Terminate does not ask the player to
        /// close.
        /// </summary>
        private bool fVersion12 = false;
        /// <summary>
        /// Guards InitializeData so the fixed elements are added only once. Dictionary.Add throws
        /// on a duplicate key, which is why Reset clears the table before it clears this flag and
        /// rebuilds.
        /// </summary>
        private bool fDataInitialized = false;
        /// <summary>
        /// Outcome of the latest API call, returned as a number by GetLastError. The initialize,
        /// terminate, commit, get and set paths assign it before returning. Internal helpers that
        /// call GetValue also overwrite it as a side effect.
        /// </summary>
        private ErrorCode fLastError = ErrorCode.Success;
        /// <summary>
        /// Lifecycle gate: NotInitialized until Initialize, Running until Terminate, then
        /// Terminated. Get, Set, Commit and Terminate refuse outside Running, each with its own
        /// error code. Only Reset or ResetState returns the state to NotInitialized.
        /// </summary>
        private SessionState fSessionState = SessionState.NotInitialized;
        /// <summary>
        /// When false, CheckCMIFeedback validates interaction responses against the interaction's
        /// type. It is never assigned true in this class, only copied by Clone, so the strict
        /// branch always runs here.
        /// </summary>
        private bool fLooseChecking = false;
        /// <summary>
        /// Position in cmi.objectives of the sequencing objective marked primary, counted only
        /// among objectives with a non-empty Id. It stays -1 when there is no such objective.
        /// </summary>
        private int fPrimaryObjectiveIndex = -1;
        /// <summary>
        /// Navigation request recorded by SetNavRequest, or set by Terminate for logout and
        /// time-out exits. It is handed to the player only during Terminate; Unknown means nothing
        /// is pending.
        /// </summary>
        private NavigationRequest fRequestOnTerminate = NavigationRequest.Unknown;
        /// <summary>
        /// Target identifier for a Choose request, parsed from "{target=...}". It is null for every
        /// other request.
        /// </summary>
        private string fArgumentOnTerminate = null;
        /// <summary>
        /// The whole data model: one CMIComponent per full dotted element name, such as
        /// "cmi.objectives.0.score.raw". Collection slots are added on demand. Each collection's
        /// _count entry holds the number of slots as an invariant integer string, which the index
        /// checks parse with int.Parse.
        /// </summary>
        private Dictionary<string, CMIComponent> fComponents = new Dictionary<string, CMIComponent>();
        /// <summary>
        /// Comma-terminated list of lowercase two-letter primary language subtags;
        /// fThreeLetterCodes below holds three-letter ones in the same form. CheckCMILanguage
        /// appends a comma to the lowercased subtag before calling Contains, so a subtag matches
        /// only as a whole entry followed by its comma.
        /// </summary>
        private readonly string fTwoLetterCodes = "ab,aa,af,ak,sq,am,ar,an,hy,as,av,ae,ay,az,bm,ba,eu,be,bn,bh,bi,nb,bs,br,bg,my,es,ca,ch,ce,ny,zh,za,cu,cv,kw,co,cr,hr,cs,da,dv,nl,dz,en,eo,et,ee,fo,fj,fi,nl,fr,fy,ff,gd,gl,lg,ka,de,ki,el,kl,gn,gu,ht,ha,he,hz,hi,ho,hu,is,io,ig,id,ia,ie,iu,ik,ga,it,ja,jv,kl,kn,kr,ks,kk,km,ki,rw,ky,kv,kg,ko,kj,ku,kj,lo,la,lv,lb,li,ln,lt,lu,lb,mk,mg,ms,ml,mt,gv,mi,mr,mh,mo,mn,na,nv,nd,nr,ng,ne,se,nd,no,nb,nn,ny,nn,oc,oj,cu,or,om,os,os,pi,pa,fa,pl,pt,oc,pa,ps,qu,rm,ro,rn,ru,sm,sg,sa,sc,gd,sr,sn,ii,sd,si,sk,sl,so,st,nr,es,su,sw,ss,sv,tl,ty,tg,ta,tt,te,th,bo,ti,to,ts,tn,tr,tk,tw,ug,uk,ur,uz,ca,ve,vi,vo,wa,cy,wo,xh,yi,yo,za,zu,"; 
        private readonly string fThreeLetterCodes = "abk,ace,ach,ada,ady,ady,aar,afh,afr,afa,aka,akk,alb,sqi,ale,alg,tut,amh,apa,ara,arg,arc,arp,arn,arw,arm,hye,art,asm,ast,ath,aus,map,ava,ave,awa,aym,aze,ast,ban,bat,bal,bam,bai,bad,bnt,bas,bak,baq,eus,btk,bej,bel,bem,ben,ber,bho,bih,bik,byn,bin,bis,byn,nob,bos,bra,bre,bug,bul,bua,bur,mya,cad,car,spa,cat,cau,ceb,cel,cai,chg,cmc,cha,che,chr,nya,chy,chb,nya,chi,zho,chn,chp,cho,zha,chu,chk,chv,nwc,nwc,cop,cor,cos,cre,mus,and,crp,cpe,cpf,cpp,crh,crh,scr,hrv,cus,cze,ces,dak,dan,dar,day,del,din,div,doi,dgr,dra,dua,dut,nld,dum,dyu,dzo,efi,egy,eka,elx,eng,enm,ang,myv,epo,est,ewe,ewo,fan,fat,fao,fij,fil,fin,fiu,fon,fre,fra,frm,fro,fry,fur,ful,gaa,gla,glg,lug,gay,gba,gez,geo,kat,ger,deu,nds,gmh,goh,gem,kik,gil,gon,gor,got,grb,grc,gre,ell,grn,guj,gwi,hai,hat,hat,hau,haw,heb,her,hil,him,hin,hmo,hit,hmn,hun,hup,iba,ice,isl,ido,ibo,ijo,ilo,smn,inc,ine,ind,inh,ina,ile,iku,ipk,ira,gle,mga,sga,iro,ita,jpn,jav,jrb,jpr,kbd,kab,kac,kal,xal,kam,kan,kau,krc,kaa,kar,kas,csb,kaw,kaz,kha,khm,khi,kho,kik,kmb,kin,kir,tlh,kom,kon,kok,kor,kos,kpe,kro,kua,kum,kur,kru,kut,kua,lad,lah,lam,lao,lat,lav,ltz,lez,lim,lim,lim,lin,lit,jbo,dsb,loz,lub,lua,lui,smj,lun,luo,ltz,lus,mac,mkd,mad,mag,mai,mak,mlg,may,msa,mal,mlt,mnc,mdr,man,mni,mno,glv,mao,mri,mar,chm,mah,mwr,mas,myn,men,mic,min,mwl,mis,moh,mdf,mol,mkh,lol,mon,mos,mul,mun,nah,nau,nav,nde,nbl,ndo,nap,new,nep,new,nia,nic,ssa,niu,nog,non,nai,sme,nde,nor,nob,nno,nub,nym,nya,nyn,nno,nyo,nzi,oci,oji,chu,nwc,ori,orm,osa,oss,oto,pal,pau,pli,pam,pag,pan,pap,paa,per,fas,peo,phi,phn,fil,pon,pol,por,pra,oci,pro,pan,pus,que,roh,raj,rap,rar,roa,rum,ron,rom,run,rus,sal,sam,smi,smo,sad,sag,san,sat,srd,sas,sco,gla,sel,sem,scc,srp,srr,shn,sna,iii,scn,sid,sgn,bla,snd,sin,sit,sio,sms,den,sla,slo,slk,slv,sog,som,son,snk,wen,nso,sot,sai,sma,nbl,spa,suk,sux,sun,sus,swa,ssw,swe,syr,tgl,tah,tai,tgk,tmh,tam,tat,tel,ter,tet,tha,tib,bod,tig,tir,tem,tiv,tlh,tli,tpi,tkl,tog,ton,tsi,tso,tsn,tum,tup,tur,ota,tuk,tvl,tyv,twi,udm,uga,uig,ukr,umb,und,hsb,urd,uzb,vai,cat,ven,vie,vol,vot,wak,wal,wln,war,was,wel,cym,wol,xho,sah,yao,yap,yid,yor,ypk,znd,zap,zen,zha,zul,zun,"; 

        /// Dataless constructor
        private DataModel()
        { }

        /// CONSTRUCTORS /////////////////////////////////////////////////////////
        public DataModel(Activity activity, Sequence sequencer, IScormPlayer player)
        {
            // The collaborators are stored before InitializeData runs, because it reads
            // fActivity.Item for launch data, thresholds, limits and objectives.
            fActivity = activity;
            fSequencer = sequencer;
            fPlayer = player;

            // Builds the fixed elements immediately, so a new model is ready for Initialize.
            InitializeData();
        }

        /// CLONING /////////////////////////////////////////////////////////////

        public object Clone()
        {
            // Builds a separate model that shares the same activity, sequencer and player
            // references but has its own component table and state flags. The private constructor
            // is used so InitializeData does not run and the table is filled only by copying.
            DataModel clone = new DataModel();

            clone.fActivity = this.fActivity;
            clone.fSequencer = this.fSequencer;
            clone.fPlayer = this.fPlayer;
            clone.fComponents.Clear();
            foreach (CMIComponent c in fComponents.Values)
            {
                // Each component is rebuilt through the constructor, which sets the copy's
                // DefaultValue to the source's current Value. A Save on the clone therefore writes
                // only values changed after cloning.
                clone.fComponents.Add(c.Name, new CMIComponent(c.Name, c.Value,
                    c.ReadStautus, c.DataType));
            }

            // The session state, pending navigation request and mode flags are copied too, so a
            // clone taken mid-session is still Running.
            clone.fVersion12 = this.fVersion12;
            clone.fDataInitialized = this.fDataInitialized;
            clone.fLastError = this.fLastError;
            clone.fSessionState = this.fSessionState;
            clone.fLooseChecking = this.fLooseChecking;
            clone.fPrimaryObjectiveIndex = this.fPrimaryObjectiveIndex;
            clone.fRequestOnTerminate = this.fRequestOnTerminate;
            clone.fArgumentOnTerminate = this.fArgumentOnTerminate;

            return clone;
        }

        //// SERIALIZATION ///////////////////////////////////////////////////////

        internal void Save(XmlWriter writer)
        {
            // Writes a <data> element holding one <entry name="..." value="..."/> per component
            // whose value differs from the value it was created with; elements still at their
            // creation value are left out.
            writer.WriteStartElement("data");

            foreach (CMIComponent c in fComponents.Values)
            {
                // String == compares contents, so a value set back to its original text counts as
                // unchanged. A null default compared with an empty string counts as a change.
                if (c.Value != c.DefaultValue)
                {
                    writer.WriteStartElement("entry");
                    writer.WriteAttributeString("name", c.Name);
                    writer.WriteAttributeString("value", c.Value);                    
                    writer.WriteEndElement();
                }
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Restores entries written by Save. The reader is expected on the &lt;data&gt; element or
        /// one of its attributes, and on return it has moved past that element, whether the element
        /// was empty or not.
        /// </summary>
        internal void Load(XmlTextReader xml)
        {
            // Builds the fixed elements first if that has not happened yet, so saved values for
            // them have somewhere to go.
            if (!fDataInitialized)
            {
                InitializeData();
            }

            // Returns from any attribute to the element node, so IsEmptyElement and Read act on
            // <data> itself.
            xml.MoveToElement();


            // Only a non-empty <data> has entries to read; an empty one is simply stepped past
            // below.
            if (!xml.IsEmptyElement)
            {


                // Moves onto the first child. The loop then visits siblings until the closing
                // </data> or the end of input, using Skip to step over each node together with its
                // subtree.
                xml.Read();

                // Skip always advances the reader, so every branch of the loop makes progress and
                // the loop cannot spin on one node.
                while (xml.NodeType != XmlNodeType.EndElement && !xml.EOF)
                {
                    if (xml.NodeType == XmlNodeType.Element)
                    {

                        switch (xml.Name)
                        {
                            case "entry":
                                string name = string.Empty;

                                string val = string.Empty;
                                // Reads the name and value attributes in any order and ignores
                                // other attributes. A FormatException or ArgumentException while
                                // reading one is traced, and that attribute's variable keeps its
                                // empty default.
                                while (xml.MoveToNextAttribute())
                                {
                                    try
                                    {
                                        switch (xml.Name)
                                        {
                                            case "name":
                                                
                                                name = xml.Value;
                                                break;

                                            case "value":

                                                val = xml.Value;
                                                break;
                                        }

                                    }
                                    catch (FormatException f)
                                    {
                                        System.Diagnostics.Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Exception parsing imsmanifest.xml at line {0} offset {1}: {2}", xml.LineNumber, xml.LinePosition, f));
                                    }
                                    catch (ArgumentException g)
                                    {
                                        System.Diagnostics.Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Exception parsing imsmanifest.xml at line {0} offset {1}: {2}", xml.LineNumber, xml.LinePosition, g));
                                    }

                                }

                                // Entries without a name are dropped. A name not yet in the table
                                // first gets its collection slot, created with force so the slot
                                // is added whatever the current count is.
                                if (!string.IsNullOrEmpty(name))
                                {
                                    if (!fComponents.ContainsKey(name))
                                    {
                                        // An interaction sub-objective or correct-response name
                                        // needs both the parent interaction's fields and its own
                                        // slot, hence the two creation calls.
                                        if (name.StartsWith("cmi.interactions"))
                                        {
                                            CreateInteraction(name, true);
                                            if (name.Contains(".objectives."))
                                            {
                                                CreateObjectivesInteraction(name, true);
                                            }
                                            else if (name.Contains(".correct_responses."))
                                            {
                                                CreateCorrectResponsesInteraction(name, true);
                                            }
                                        }
                                        else if (name.StartsWith("cmi.objectives"))
                                        {
                                            CreateObjective(name, true);
                                        }
                                        else if (name.StartsWith("cmi.comments_from_learner"))
                                        {
                                            CreateCommentFromLearner(name, true);
                                        }
                                        else if (name.StartsWith("cmi.comments_from_lms"))
                                        {
                                            CreateCommentFromLms(name, true);
                                        }
                                    }

                                    // Values are assigned straight to the component, bypassing
                                    // SetValue's read-only, dependency and type checks. Names
                                    // still unknown after the creation step, such as unrecognised
                                    // top-level names, are ignored.
                                    if (fComponents.ContainsKey(name))
                                    {
                                        fComponents[name].Value = val;
                                    }
                                }
                                // Returns from the attributes to the element so Skip moves past
                                // the whole <entry>, including any content, onto the next sibling.
                                xml.MoveToElement();
                                xml.Skip();
                                break;
                            // Elements with any other name are stepped over together with their
                            // subtrees.
                            default:
                                xml.Skip();
                                break;
                        }
                    }
                    else
                    {
                        // Text, whitespace and comments between entries are stepped over as well.
                        xml.Skip();
                    }
                }
                // Consumes the </data> end tag so the caller's reader continues after this
                // element.
                xml.Read();

            }
            else
            {
                // An empty <data/> has no children; one Read moves past it.
                xml.Read();
            }
        
        }


        /// PUBLIC PROPERTIES ///////////////////////////////////////////////////

        public ErrorCode LastError
        { get { return fLastError; } }

        /// <summary>
        /// The player can be replaced after construction. Terminate and the navigation validity
        /// queries use whichever player is set at the moment they run.
        /// </summary>
        public IScormPlayer Player
        {
            get { return fPlayer; }
            set { fPlayer = value; }
        }
     

        /// <summary>
        /// True only when the sequencer, organization, manifest and metadata are all present and
        /// the schema version is exactly "CAM 1.3". It changes how completion status is derived and
        /// whether an objective id may be changed once set.
        /// </summary>
        private bool Is133()
        {
            return
                fSequencer != null &&
                fSequencer.Organization != null &&
                fSequencer.Organization.Manifest != null &&
                fSequencer.Organization.Manifest.Metadata != null &&
                fSequencer.Organization.Manifest.Metadata.SchemaVersion == "CAM 1.3";
        }

        /// INTERNAL METHODS ////////////////////////////////////////////////////

        internal void Reset()
        {
            // Returns the model to a fresh attempt. All stored values and dynamically added
            // collection slots are discarded, the pending navigation request is dropped, the
            // session goes back to NotInitialized, and InitializeData rebuilds the fixed elements.
            // fVersion12 is kept.
            fComponents.Clear();
            fDataInitialized = false;
            fLastError = ErrorCode.Success;
            fRequestOnTerminate = NavigationRequest.Unknown;
            fArgumentOnTerminate = null;

            ResetState();
            InitializeData();
        }

        /// <summary>
        /// Only moves the session back to NotInitialized so Initialize can be called again; stored
        /// values are kept.
        /// </summary>
        public void ResetState()
        {
            fSessionState = SessionState.NotInitialized;
        }

        /// <summary>
        /// Builds the fixed element table from the activity's item and sequencing data. It runs
        /// only while fDataInitialized is false. Callers that need a rebuild, such as Reset, must
        /// clear the table first, because adding an existing name throws.
        /// </summary>
        private void InitializeData()
        {
            if (!fDataInitialized)
            {
                // Finds the first objective flagged primary; its measure settings feed
                // cmi.scaled_passing_score below.
                Objective primary = null;
                foreach (Objective obj in fActivity.Item.Sequencing.Objectives)
                {
                    if (obj.Primary)
                    {
                        primary = obj;
                        break;
                    }
                }

                //
                // These come from SCORM 2004 3rd Edition Run-Time Specifications 
                // section 4.2.3, table 4.2.3.2
                //
                fComponents.Add("adl.nav.request",
                    new CMIComponent("adl.nav.request",
                    "_none_", ReadStatus.ReadOnly, "CMIString255"));

                fComponents.Add("cmi._version",
                    new CMIComponent("cmi._version", "1.0", 
                    ReadStatus.ReadOnly, "CMIIdentifier"));

                // Stored empty. GetValue never returns this raw value: it passes it through
                // GetCompletionStatus, which reports "unknown" for empty when no threshold
                // overrides it.
                fComponents.Add("cmi.completion_status",
                    new CMIComponent("cmi.completion_status", "", 
                    ReadStatus.Both, "CMIVocabularyStatus"));

                string completionThreshold =
                    fActivity.Item.CompletionThreshold.ToString(CultureInfo.InvariantCulture);
                // A NaN threshold means none was given. The string formatted above is then
                // replaced by null, so GetCompletionStatus sees no threshold.
                if (float.IsNaN(fActivity.Item.CompletionThreshold))
                {
                    completionThreshold = null;
                }
                fComponents.Add("cmi.completion_threshold",
                    new CMIComponent("cmi.completion_threshold", 
                    completionThreshold, ReadStatus.ReadOnly, "CMIDecimalZeroToOne"));

                fComponents.Add("cmi.credit",
                    new CMIComponent("cmi.credit", "credit", 
                    ReadStatus.ReadOnly, "CMIVocabularyCredit"));

                fComponents.Add("cmi.entry",
                    new CMIComponent("cmi.entry", "ab-initio", 
                    ReadStatus.ReadOnly, "CMIVocabularyEntry"));

                // Write-only: content may set it, but GetValue refuses to read it. Terminate reads
                // it straight from the table to choose the exit behaviour.
                fComponents.Add("cmi.exit",
                    new CMIComponent("cmi.exit", "", 
                    ReadStatus.WriteOnly, "CMIVocabularyExit"));

                fComponents.Add("cmi.launch_data",
                    new CMIComponent("cmi.launch_data", 
                    fActivity.Item.DataFromLMS, ReadStatus.ReadOnly, "CMIString4096"));

                // Both the learner id and the learner name are taken from the operating-system
                // user name of the running process.
                fComponents.Add("cmi.learner_id",
                    new CMIComponent("cmi.learner_id", 
                    System.Environment.UserName, ReadStatus.ReadOnly, "CMIIdentifier"));

                fComponents.Add("cmi.learner_name",
                    new CMIComponent("cmi.learner_name", 
                    System.Environment.UserName, ReadStatus.ReadOnly, "CMILocalizedString"));

                fComponents.Add("cmi.learner_preference._children",
                    new CMIComponent(
                    "cmi.learner_preference._children",
                    "audio_level,language,audio_captioning,delivery_speed", 
                    ReadStatus.ReadOnly, "CMIString255"));

                fComponents.Add("cmi.learner_preference.audio_level",
                    new CMIComponent("cmi.learner_preference.audio_level", "1",
                    ReadStatus.Both, "CMIDecimalPositive"));

                fComponents.Add("cmi.learner_preference.language",
                    new CMIComponent("cmi.learner_preference.language", "", 
                    ReadStatus.Both, "CMILanguage"));

                fComponents.Add("cmi.learner_preference.delivery_speed",
                    new CMIComponent("cmi.learner_preference.delivery_speed", 
                    "1", ReadStatus.Both, "CMIDecimalPositive"));

                fComponents.Add("cmi.learner_preference.audio_captioning",
                    new CMIComponent("cmi.learner_preference.audio_captioning", 
                    "0", ReadStatus.Both, "CMISInteger"));

                // Null rather than empty marks "never set". GetValue then returns "" with
                // DataModelElementValueNotInitialized instead of Success.
                fComponents.Add("cmi.location",
                    new CMIComponent("cmi.location", null,
                        ReadStatus.Both, "CMIString4096"));

                string maxTime = fActivity.Item.Sequencing.LimitConditions.
                    AttemptAbsoluteDurationLimitString;
                // An empty duration limit is stored as null, so reads report it as not
                // initialized.
                if (string.IsNullOrEmpty(maxTime))
                {
                    maxTime = null;
                }
                fComponents.Add("cmi.max_time_allowed",
                    new CMIComponent("cmi.max_time_allowed", 
                    maxTime, ReadStatus.ReadOnly, "CMITimespan"));

                fComponents.Add("cmi.mode",
                    new CMIComponent("cmi.mode", "normal", 
                    ReadStatus.ReadOnly, "CMIVocabularyMode"));

                fComponents.Add("cmi.progress_measure",
                    new CMIComponent("cmi.progress_measure", null, 
                    ReadStatus.Both, "CMIDecimalZeroToOne"));

                // A passing score exists only when the primary objective is satisfied by measure.
                // For example, a MinNormalizedMeasure of 0.6 is stored as "0.6"; otherwise the
                // value is null, which GetSuccessStatus treats as having no threshold.
                float minSatisfiedMeasure = float.NaN;
                if (primary != null && primary.SatisfiedByMeasure)
                {
                    minSatisfiedMeasure = primary.MinNormalizedMeasure;
                }
                fComponents.Add("cmi.scaled_passing_score",
                    new CMIComponent("cmi.scaled_passing_score",
                        float.IsNaN(minSatisfiedMeasure) ? null : minSatisfiedMeasure.ToString(CultureInfo.InvariantCulture),
                        ReadStatus.ReadOnly, "CMIDecimalMinusOneToOne"));

                fComponents.Add("cmi.score._children",
                    new CMIComponent("cmi.score._children",
                    "scaled,min,max,raw", ReadStatus.ReadOnly, "CMIString255"));

                fComponents.Add("cmi.score.scaled",
                    new CMIComponent("cmi.score.scaled", null,
                    ReadStatus.Both, "CMIDecimalMinusOneToOne"));

                fComponents.Add("cmi.score.raw",
                    new CMIComponent("cmi.score.raw", null, 
                    ReadStatus.Both, "CMIDecimalOrCMIBlank"));

                fComponents.Add("cmi.score.max",
                    new CMIComponent("cmi.score.max", null,
                    ReadStatus.Both, "CMIDecimalOrCMIBlank"));

                fComponents.Add("cmi.score.min",
                    new CMIComponent("cmi.score.min", null, 
                    ReadStatus.Both, "CMIDecimalOrCMIBlank"));

                // Write-only and cleared after each Terminate, which first adds its value into
                // cmi.total_time.
                fComponents.Add("cmi.session_time",
                    new CMIComponent("cmi.session_time", "", 
                    ReadStatus.WriteOnly, "CMITimespan"));

                fComponents.Add("cmi.success_status",
                    new CMIComponent("cmi.success_status", "", 
                        ReadStatus.Both, "CMIVocabularyStatus"));

                fComponents.Add("cmi.suspend_data",
                    new CMIComponent("cmi.suspend_data", null, 
                    ReadStatus.Both, "CMIString4096"));

                // The item's TimeLimitAction is stored through its default ToString. Read-only
                // values never pass through DoSetValue, so this text is not checked against the
                // time-limit vocabulary.
                fComponents.Add("cmi.time_limit_action",
                    new CMIComponent("cmi.time_limit_action", 
                    fActivity.Item.TimeLimitAction.ToString(), ReadStatus.ReadOnly, "CMIVocabularyTimeLimitAction"));

                // Starts at zero in the newer duration form; Terminate accumulates session times
                // into it.
                fComponents.Add("cmi.total_time",
                    new CMIComponent("cmi.total_time", "PT0H0M0S", 
                    ReadStatus.ReadOnly, "CMITimespan"));

                //
                // Where do these come from? Not mentioned in the run-time spec, but here
                // just the same.
                //
                fComponents.Add("cmi.comments_from_learner._children",
                    new CMIComponent("cmi.comments_from_learner._children",
                    "comment,location,timestamp", ReadStatus.ReadOnly, "CMIString255"));

                // Each collection starts with a count of "0". The index checks parse this string
                // with int.Parse, so it must always hold a plain invariant integer.
                fComponents.Add("cmi.comments_from_learner._count",
                    new CMIComponent("cmi.comments_from_learner._count", 
                    "0", ReadStatus.ReadOnly, "CMIInteger"));

                fComponents.Add("cmi.comments_from_lms._children",
                    new CMIComponent("cmi.comments_from_lms._children",
                    "comment,location,timestamp", ReadStatus.ReadOnly, "CMIString255"));

                fComponents.Add("cmi.comments_from_lms._count",
                    new CMIComponent("cmi.comments_from_lms._count", 
                    "0", ReadStatus.ReadOnly, "CMIInteger"));

                fComponents.Add("cmi.objectives._children",
                    new CMIComponent("cmi.objectives._children",
                    "id,score,success_status,completion_status,description,progress_measure", ReadStatus.ReadOnly, "CMIString255"));

                // The objectives count must be in the table before the loop below, because
                // CreateObjective parses it to decide whether an index is the next free one.
                fComponents.Add("cmi.objectives._count",
                    new CMIComponent("cmi.objectives._count",
                    "0", ReadStatus.ReadOnly, "CMIInteger"));

                // Objectives without an Id are skipped and use no index. With sequencing
                // objectives A, an unnamed one, and B, the table gets slot 0 for A, slot 1 for B
                // and a count of "2".
                int objectiveCount = 0;
                foreach (Objective obj in fActivity.Item.Sequencing.Objectives)
                {
                    if (!string.IsNullOrEmpty(obj.Id))
                    {
                        if (obj.Primary)
                        {
                            fPrimaryObjectiveIndex = objectiveCount;
                        }

                        string prefix = "cmi.objectives." + objectiveCount + ".id";
                        // CreateObjective adds the slot because objectiveCount always equals the
                        // current count here, and it raises the count by one. The id is then
                        // written directly, bypassing the identifier syntax check.
                        CreateObjective(prefix, false);

                        fComponents[prefix].Value = obj.Id;

                        ++objectiveCount;
                    }
                }

                fComponents.Add("cmi.interactions._children",
                    new CMIComponent("cmi.interactions._children",
                    "id,type,objectives,timestamp,correct_responses,weighting,learner_response,result,latency,description", ReadStatus.ReadOnly, "CMIString255"));

                fComponents.Add("cmi.interactions._count",
                    new CMIComponent("cmi.interactions._count", "0", ReadStatus.ReadOnly, "CMIInteger"));

                // Marks the fixed set as built; Load and Reset consult this flag.
                fDataInitialized = true;
            }
        }

        /// interface ISCORMAPI /////////////////////////////////////////////////

        public string version { get { return "1.0"; } }

        /// <summary>
        /// Entry point for content that uses the older API. It switches the model into its
        /// older-standard mode before running the shared Initialize, and the flag stays set even if
        /// initialization fails.
        /// </summary>
        public string LMSInitialize(string param)
        {
            fVersion12 = true;
            return Initialize(param);
        }

        /// <summary>
        /// Starts the session. It accepts only an empty argument and only from NotInitialized. A
        /// second call while Running, or any call after Terminate, fails with its own error and
        /// leaves the state unchanged.
        /// </summary>
        public string Initialize(string param)
        {
            Log("Initialize('" + param + "')");

            if (!string.IsNullOrEmpty(param))
            {
                // param must be NULL
                fLastError = ErrorCode.GeneralArgumentError;
                return "false";
            }

            if (fSessionState == SessionState.Running)
            {
                fLastError = ErrorCode.AlreadyInitialized;
                return "false";
            }

            if (fSessionState == SessionState.Terminated)
            {
                fLastError = ErrorCode.ContentInstanceTerminated;
                return "false";                
            }

            // Success replaces any error left by earlier calls, so GetLastError reads 0 right
            // after a good Initialize.
            fSessionState = SessionState.Running;
            fLastError = ErrorCode.Success;

            return "true";
        }

        /// <summary>
        /// Older-API alias; it shares Terminate's checks and exit handling, and the older-mode flag
        /// then suppresses the close request.
        /// </summary>
        public string LMSFinish(string param)
        {
            return Terminate(param);
        }

        /// <summary>
        /// Ends the session. After the argument and state checks it chooses the exit behaviour from
        /// cmi.exit and any pending navigation request, folds session time into total time,
        /// commits, and marks the session Terminated. Only then does it pass the request to the
        /// player and, if needed, ask it to close.
        /// </summary>
        public string Terminate(string param)
        {
            Log("Terminate('" + param + "')");

            if (!string.IsNullOrEmpty(param))
            {
                // param must be NULL
                fLastError = ErrorCode.GeneralArgumentError;
                return "false";
            }

            if (fSessionState == SessionState.NotInitialized)
            {
                fLastError = ErrorCode.TerminationBeforeInitialization;
                return "false";
            }

            if (fSessionState == SessionState.Terminated)
            {
                fLastError = ErrorCode.TerminationAfterTermination;
                return "false";                
            }

            // cmi.exit is read straight from the table, because it is write-only to content and
            // GetValue would refuse it.
            string exitMode = "";
            if (fComponents.ContainsKey("cmi.exit"))
            {
                exitMode = fComponents["cmi.exit"].Value;
            }

            bool closePlayer = false;

            // "suspend" marks the activity suspended and makes the next entry "resume". "logout"
            // and "time-out" replace any content request with SuspendAll or ExitAll and close the
            // player. Any other value, including "normal" and empty, keeps the content's request
            // and resumes only when that request was suspendAll.
            switch (exitMode)
            {
                case "suspend":
                    if (fActivity != null)
                    {
                        fActivity.Suspended = true;
                    }
                    fComponents["cmi.entry"].Value = "resume";
                    break;

                case "logout":
                    fRequestOnTerminate = NavigationRequest.SuspendAll;
                    fArgumentOnTerminate = null;
                    fComponents["cmi.entry"].Value = "resume";
                    closePlayer = true;
                    break;

                case "time-out":
                    fRequestOnTerminate = NavigationRequest.ExitAll;
                    fArgumentOnTerminate = null;
                    fComponents["cmi.entry"].Value = "";
                    closePlayer = true;
                    break;

                default:
                    if (fRequestOnTerminate == NavigationRequest.SuspendAll)
                    {
                        closePlayer = true;
                        fComponents["cmi.entry"].Value = "resume";
                    }
                    else
                    {
                        fComponents["cmi.entry"].Value = "";
                    }
                    break;
            }

            // Session time is added only when content set it. In newer mode, a session of
            // "PT1H30M" on a total of "PT0H0M0S" parses to 1:30:00 and is written back as
            // "PT1H30M". In older mode the initial total "PT0H0M0S" fails the hh:mm:ss check and
            // counts as zero, so a session of "01:02:03" gives a total of "01:02:03.00".
            TimeSpan sessionTime = new TimeSpan(0);
            if (!string.IsNullOrEmpty(fComponents["cmi.session_time"].Value))
            {
                sessionTime = StringToTimeSpan(fComponents["cmi.session_time"].Value);

                TimeSpan totalTime = StringToTimeSpan(fComponents["cmi.total_time"].Value);
                totalTime += sessionTime;
                fComponents["cmi.total_time"].Value = TimeSpanToString(totalTime);
            }
            // Cleared so the same session time cannot be added again on a later Terminate.
            fComponents["cmi.session_time"].Value = "";

            // Commit runs while the state is still Running; after the state change below it would
            // fail with CommitAfterTermination. Its result is not checked.
            Commit("");

            fSessionState = SessionState.Terminated;
            // The request goes to the player after the state has become Terminated, so any Get or
            // Set arriving from then on is refused.
            if (fRequestOnTerminate != NavigationRequest.Unknown &&
                fPlayer != null)
            {
                fPlayer.SequenceRequest(fRequestOnTerminate, fArgumentOnTerminate);
            }

            // A close is requested only for newer-API sessions; in older mode the close decided
            // above is not acted on.
            if (fPlayer != null && closePlayer != false && !fVersion12)
            {
                fPlayer.PostClose();
            }

            // Abandoning the attempt means resetting this run-time object.
            if (fRequestOnTerminate == NavigationRequest.Abandon)
            {
                // Reset also returns the session to NotInitialized, so the same object can be
                // initialized again for the new attempt.
                Reset();
            }

            // The pending request is cleared whether or not it was delivered, so each request
            // applies to one Terminate only.
            fLastError = ErrorCode.Success;
            fRequestOnTerminate = NavigationRequest.Unknown;
            fArgumentOnTerminate = null;
            return "true";
        }

        public string LMSCommit(string param)
        {
            return Commit(param);
        }

        /// <summary>
        /// Checks only the argument and the session state and stores nothing itself; Terminate
        /// depends on it succeeding while the session is still Running.
        /// </summary>
        public string Commit(string param)
        {
            Log("Commit('" + param + "')");

            if (!string.IsNullOrEmpty(param))
            {
                // param must be NULL
                fLastError = ErrorCode.GeneralArgumentError;
                return "false";
            }

            if (fSessionState == SessionState.NotInitialized)
            {
                fLastError = ErrorCode.CommitBeforeInitialization;
                return "false";
            }

            if (fSessionState == SessionState.Terminated)
            {
                fLastError = ErrorCode.CommitAfterTermination;
                return "false";
            }

            fLastError = ErrorCode.Success;
            return "true";
        }

        public string LMSGetLastError()
        {
            return GetLastError();
        }

        /// <summary>
        /// Returns the numeric code of fLastError as an invariant string. It logs but does not
        /// change fLastError, so repeated calls return the same code.
        /// </summary>
        public string GetLastError()
        {
            Log("GetLastError(): " + fLastError.ToString());
            return ((int)fLastError).ToString(CultureInfo.InvariantCulture);
        }

        public string LMSGetErrorString(string errorCode)
        {
            return GetErrorString(errorCode);
        }

        /// <summary>
        /// Parses the code and delegates to the static integer overload; text that is not a number
        /// gives "Unknown Error Code".
        /// </summary>
        public string GetErrorString(string errorCode)
        {
            Log("GetErrorString('" + errorCode + "')");

            int code;
            if (int.TryParse(errorCode, out code))
            {
                return GetErrorString(Convert.ToInt32(errorCode));
            }

            return "Unknown Error Code";
        }

        public string LMSGetDiagnostic(string param)
        {
            return GetDiagnostic(param);
        }

        /// <summary>
        /// Returns the same text as GetErrorString, except that an unrecognised or non-numeric code
        /// yields an empty string.
        /// </summary>
        public string GetDiagnostic(string param)
        {
            Log("GetDiagnostic('" + param + "')");

            string diag = GetErrorString(param);
            if (diag == "Unknown Error Code")
                return "";

            return diag;
        }

        /// <summary>
        /// Older-API read. For cmi.suspend_data that was never set, the not-initialized error is
        /// turned into Success so content sees a plain empty string. Every other element keeps
        /// GetValue's error.
        /// </summary>
        public string LMSGetValue(string name)
        {

            string val = GetValue(name);

        
            if (string.IsNullOrEmpty(val))
            {
                if (name == "cmi.suspend_data" && fLastError == ErrorCode.DataModelElementValueNotInitialized)
                {
                    fLastError = ErrorCode.Success;
                }
            }


            return val;
        }

        /// <summary>
        /// Read path: argument and state checks, older-name conversion, then routing by prefix.
        /// Collection names go to their handlers before the generic _count and _children checks, so
        /// "cmi.objectives._count" is answered there, while "cmi.score._count" falls through to
        /// DataModelElementCannotHaveCount.
        /// </summary>
        public string GetValue(string name)
        {
            Log("GetValue('" + name + "')");

            if (string.IsNullOrEmpty(name))
            {
                fLastError = ErrorCode.GeneralGetFailure;
                return "";
            }

            if (fSessionState == SessionState.NotInitialized)
            {
                fLastError = ErrorCode.RetrieveDataBeforeInitialization;
                return "";
            }

            if (fSessionState == SessionState.Terminated)
            {
                fLastError = ErrorCode.RetrieveDataAfterTermination;
                return "";
            }

            name = ConvertScorm12Name(name);

            // A name without a dot, such as "cmi", cannot address an element.
            if (name.IndexOf(".") == -1)
            {
                fLastError = ErrorCode.UndefinedDataModelElement;
                return "";
            }

            if (name.StartsWith("adl.nav.request_valid."))
            {
                return GetNavRequestValid(name);
            }

            if (name.StartsWith("cmi.comments_from_learner."))
            {
                return GetCommentsFromLearnerValue(name);
            }

            if (name.StartsWith("cmi.comments_from_lms."))
            {
                return GetCommentsFromLmsValue(name);
            }

            if (name.StartsWith("cmi.objectives."))
            {
                return GetObjectiveValue(name);
            }

            if (name.StartsWith("cmi.interactions."))
            {
                return GetInteractionValue(name);
            }

            if (name.EndsWith("._count"))
            {
                fLastError = ErrorCode.DataModelElementCannotHaveCount;
                return "";
            }

            // Only these two non-collection _children lists are readable. Any other "._children"
            // name, such as "cmi.location._children", reports that the element has no children.
            if (name.EndsWith("._children") && name != "cmi.learner_preference._children" && name != "cmi.score._children")
            {
                fLastError = ErrorCode.DataModelElementDoesNotHaveChildren;
                return "";
            }

            if (!fComponents.ContainsKey(name))
            {
                fLastError = ErrorCode.UndefinedDataModelElement;
                return "";
            }

            CMIComponent c = fComponents[name];
            // Write-only elements such as cmi.exit and cmi.session_time exist in the table but
            // cannot be read back by content.
            if (c.ReadStautus == ReadStatus.WriteOnly)
            {
                fLastError = ErrorCode.DataModelElementIsWriteOnly;
                return "";
            }

            string val = c.Value;
            // Status reads are derived, not raw. Completion compares progress against the
            // threshold and success compares the scaled score against the passing score; either
            // comparison can override what content stored.
            if (name == "cmi.completion_status")
            {
                val = GetCompletionStatus(val);
            }
            else if (name == "cmi.success_status")
            {
                val = GetSuccessStatus(val);
            }

            // Success is set after the status helpers, because GetSuccessStatus calls GetValue
            // internally and would otherwise leave that inner call's error behind.
            fLastError = ErrorCode.Success;
            // Null marks a value that was never set. For the listed optional elements this is
            // reported as DataModelElementValueNotInitialized; any other null element reads as ""
            // with Success.
            if (val == null)
            {
                if (name.Contains(".score.") ||
                    name == "cmi.location" ||
                    name == "cmi.suspend_data" ||
                    name == "cmi.max_time_allowed" ||
                    name == "cmi.progress_measure" ||
                    name == "cmi.scaled_passing_score")
                {
                    fLastError = ErrorCode.DataModelElementValueNotInitialized;
                }

                val = "";
            }

            return val;
        }

        public string LMSSetValue(string name, string val)
        {
            return SetValue(name, val);
        }

        /// <summary>
        /// Write path that mirrors GetValue: checks, name conversion, then routing. adl.nav.request
        /// goes to SetNavRequest, which bypasses DoSetValue and therefore the element's read-only
        /// status. Collection names go to their handlers, and everything else goes to DoSetValue.
        /// </summary>
        public string SetValue(string name, string val)
        {
            Log("SetValue('" + name + ", " + val + "')");

            if (string.IsNullOrEmpty(name))
            {
                fLastError = ErrorCode.GeneralSetFailure;
                return "false";
            }

            if (fSessionState == SessionState.NotInitialized)
            {
                fLastError = ErrorCode.StoreDataBeforeInitialization;
                return "false";
            }

            if (fSessionState == SessionState.Terminated)
            {
                fLastError = ErrorCode.StoreDataAfterTermination;
                return "false";
            }

            name = ConvertScorm12Name(name);

            // Any name containing a _children or _count segment, at any depth, is rejected as
            // read-only before routing.
            if ((name.IndexOf("._children") != -1) || (name.IndexOf("._count") != -1))
            {
                fLastError = ErrorCode.DataModelElementIsReadOnly;
                return "false";
            }

            if (name.IndexOf(".") == -1)
            {
                fLastError = ErrorCode.UndefinedDataModelElement;
                return "false";
            }

            if (name.EndsWith("._count"))
            {
                fLastError = ErrorCode.DataModelElementCannotHaveCount;
                return "false";
            }

            if (name.EndsWith("._children"))
            {
                fLastError = ErrorCode.DataModelElementDoesNotHaveChildren;
                return "false";
            }

            if (name == "adl.nav.request")
            {
                return SetNavRequest(val);
            }

            // The validity queries can only be read; writing one is a read-only error.
            if (name.StartsWith("adl.nav.request_valid."))
            {
                fLastError = ErrorCode.DataModelElementIsReadOnly;
                return "false";
            }

            if (name.StartsWith("cmi.comments_from_learner."))
            {
                return SetCommentsFromLearnerValue(name, val);
            }

            if (name.StartsWith("cmi.comments_from_lms."))
            {
                return SetCommentsFromLmsValue(name, val);
            }

            if (name.StartsWith("cmi.objectives."))
            {
                return SetObjectiveValue(name, val);
            }

            if (name.StartsWith("cmi.interactions."))
            {
                return SetInteractionValue(name, val);
            }

            // Top-level elements are stored directly, subject to existence, read-only, type and
            // range checks.
            return DoSetValue(name, val);
        }

        /// <summary>
        /// Maps older-API names to newer ones, in older mode only. Exact names are mapped first,
        /// then segment rewrites apply. For example, "cmi.core.score.raw" loses ".core" to become
        /// "cmi.score.raw", "cmi.student_data.max_time_allowed" becomes "cmi.max_time_allowed", and
        /// "cmi.objectives.0.status" becomes "cmi.objectives.0.completion_status".
        /// </summary>
        private string ConvertScorm12Name(string name)
        {
            if (!fVersion12)
                return name;

            string converted = name;

            switch (name)
            {
                case "cmi.core.student_id":
                    converted = "cmi.learner_id";
                    break;
                case "cmi.core.student_name":
                    converted = "cmi.learner_name";
                    break;
                case "cmi.core.lesson_location":
                    converted = "cmi.location";
                    break;
                case "cmi.core.lesson_mode":
                    converted = "cmi.mode";
                    break;
                case "cmi.core.lesson_status":
                    converted = "cmi.completion_status";
                    break;
                case "cmi.comments":
                    converted = "cmi.comments_from_learner";
                    break;
                case "cmi.student_data.mastery_score":
                    converted = "cmi.scaled_passing_score";
                    break;
                case "cmi.student_preference.audio":
                    converted = "cmi.learner_preference.audio_level";
                    break;
                case "cmi.student_preference.speed":
                    converted = "cmi.learner_preference.delivery_speed";
                    break;
                case "cmi.student_preference.text":
                    converted = "cmi.learner_preference.audio_captioning";
                    break;
            }

            // Replace removes every occurrence of ".core", so names the switch above did not
            // handle still lose that segment.
            if (converted.Contains(".core."))
            {
                converted = converted.Replace(".core", "");
            }

            if (converted.Contains(".student_data."))
            {
                converted = converted.Replace(".student_data", "");
            }

            if (converted.Contains(".student_preference."))
            {
                converted = converted.Replace(".student_preference.", ".learner_preference.");
            }

            if (converted.StartsWith("cmi.objectives.") && converted.EndsWith(".status"))
            {
                converted = converted.Replace(".status", ".completion_status");
            }

            // Interaction renames act on the last segment only. "cmi.interactions.0.time" gains
            // "stamp" to become "cmi.interactions.0.timestamp", and
            // "cmi.interactions.0.student_response" becomes "cmi.interactions.0.learner_response".
            if (converted.StartsWith("cmi.interactions."))
            {
                if (converted.EndsWith(".time"))
                {
                    converted += "stamp";
                }
                else if (converted.EndsWith(".student_response"))
                {
                    converted = converted.Replace(".student_", ".learner_");
                }
            }

            return converted;
        }

        /// <summary>
        /// Direct table read for other parts of the player. No session check, read restriction or
        /// status derivation applies. An unknown name yields "" without an error, and a null value
        /// is returned as null.
        /// </summary>
        internal string InternalGetValue(string name)
        {
            if (fComponents.ContainsKey(name))
            {
                return fComponents[name].Value;
            }

            return "";
        }

        /// <summary>
        /// Direct table write with no checks. Names not in the table are ignored, so this method
        /// cannot create collection slots.
        /// </summary>
        internal void InternalSetValue(string name, string val)
        {
            if (fComponents.ContainsKey(name))
            {
                fComponents[name].Value = val;
            }
        }

		/// <summary>
		/// Derives the completion status reported to content. With no threshold, the stored value
		/// is used ("unknown" when empty). With a threshold but no progress measure, non-1.3
		/// packages report "unknown" and 1.3 packages the stored value. With both, progress
		/// decides: a threshold of 0.8 with progress 0.75 gives "incomplete", and progress 0.8
		/// gives "completed".
		/// </summary>
		internal string GetCompletionStatus(string stored)
        {
            string completionThreshold = InternalGetValue("cmi.completion_threshold");
            if (string.IsNullOrEmpty(completionThreshold))
            {
                // no threshold set, return stored
                return string.IsNullOrEmpty(stored) ? "unknown" : stored;
            }

            string progressMeasure = InternalGetValue("cmi.progress_measure");
            if (string.IsNullOrEmpty(progressMeasure))
            {
                if (!Is133())
                {
                    return "unknown";
                }

                // completion not specified, return stored
                return string.IsNullOrEmpty(stored) ? "unknown" : stored;
            }

            // If either number fails to parse, the stored value is returned unchanged, even when
            // it is empty.
            double measure, threshold;
            if (double.TryParse(progressMeasure, NumberStyles.Float, CultureInfo.InvariantCulture, out measure) &&
                double.TryParse(completionThreshold, NumberStyles.Float, CultureInfo.InvariantCulture, out threshold))
            {
                if (measure >= threshold)
                {
                    return "completed";
                }
                else
                {
                    return "incomplete";
                }
            }

            return stored;
        }

        /// <summary>
        /// Derives the success status. Without a passing score the stored value is used ("unknown"
        /// when empty). With a passing score but no scaled score the result is "unknown". Otherwise
        /// the score decides: a passing score of 0.6 with a scaled score of 0.55 gives "failed",
        /// and 0.6 gives "passed".
        /// </summary>
        private string GetSuccessStatus(string stored)
        {
            // Reading through GetValue changes fLastError; a missing passing score sets
            // DataModelElementValueNotInitialized. GetValue, the only caller, sets Success again
            // afterwards.
            string satisfiedMeasure = GetValue("cmi.scaled_passing_score");
            if (string.IsNullOrEmpty(satisfiedMeasure))
            {
                // none specified or it's not expected to be satisfied by measure
                return string.IsNullOrEmpty(stored) ? "unknown" : stored;
            }

            string actualMeasure = GetValue("cmi.score.scaled");
            if (string.IsNullOrEmpty(actualMeasure))
            {
                return "unknown";
            }

            // student data exists, check it

            double minimum, actual;
            if (double.TryParse(satisfiedMeasure, NumberStyles.Float, CultureInfo.InvariantCulture, out minimum) &&
                double.TryParse(actualMeasure, NumberStyles.Float, CultureInfo.InvariantCulture, out actual))
            {
                if (actual >= minimum)
                {
                    return "passed";
                }
                else
                {
                    return "failed";
                }
            }

            return stored;
        }

        /// <summary>
        /// Parses a stored duration in the active mode's format: hh:mm:ss in older mode, otherwise
        /// the ISO 8601 duration form through XmlConvert.
        /// </summary>
        internal TimeSpan StringToTimeSpan(string val)
        {
            if (fVersion12)
            {
                return CMITimespanToTimeSpan(val);
            }

            return XmlConvert.ToTimeSpan(val);
        }

        /// <summary>
        /// Converts "hhhh:mm:ss[.ff]" by adding up hours, minutes, seconds and the fraction;
        /// "01:02:03.5" gives 1 h 2 min 3.5 s. Text that fails Check12Timespan yields zero instead
        /// of an error.
        /// </summary>
        private TimeSpan CMITimespanToTimeSpan(string val)
        {
            TimeSpan span = new TimeSpan(0);
            if (!Check12Timespan(val))
            {
                return span;
            }

            string[] parts = val.Split(':');
            int value;

            if (int.TryParse(parts[0], out value))
            {
                span += new TimeSpan(value, 0, 0);
            }
            if (int.TryParse(parts[1], out value))
            {
                span += new TimeSpan(0, value, 0);
            }

            // The seconds part is split at the point so whole seconds and the digits after it, as
            // tenths or hundredths, are added separately.
            string[] secondsParts = parts[2].Split('.');
            if (int.TryParse(secondsParts[0], out value))
            {
                span += new TimeSpan(0, 0, value);
            }
            if (secondsParts.Length > 1 && int.TryParse(secondsParts[1], out value))
            {
                span += new TimeSpan(0, 0, 0, 0, value * (secondsParts[1].Length == 1 ? 100 : 10));
            }

            return span;
        }

        /// <summary>
        /// Formats a duration in the active mode's form. Zero components are left out, and "T" is
        /// added only when a time part follows. For example, 1 day 2 h 3.25 s gives "P1DT2H3.25S":
        /// 250 ms is written as "250" with trailing zeros trimmed, and 70 ms as "070" trimmed to
        /// "07". A zero span gives "PT0S".
        /// </summary>
        private string TimeSpanToString(TimeSpan span)
        {
            if (fVersion12)
            {
                return TimeSpanTo12String(span);
            }

            if (span == TimeSpan.Zero)
            {
                return "PT0S";
            }

            string val = "P";
            if (span.Days > 0)
            {
                val += span.Days.ToString(CultureInfo.InvariantCulture) + "D";
            }

            if (span.Hours > 0 || span.Minutes > 0 || span.Seconds > 0 || span.Milliseconds > 0)
            {
                val += "T";
            }

            if (span.Hours > 0)
            {
                val += span.Hours.ToString(CultureInfo.InvariantCulture) + "H";
            }

            if (span.Minutes > 0)
            {
                val += span.Minutes.ToString(CultureInfo.InvariantCulture) + "M";
            }

            if (span.Seconds > 0 || span.Milliseconds > 0)
            {
                val += span.Seconds.ToString(CultureInfo.InvariantCulture);
                if (span.Milliseconds > 0)
                {
                    val += "." + span.Milliseconds.ToString("000", CultureInfo.InvariantCulture).TrimEnd(new char[] { '0' });
                }
                val += "S";
            }          
            return val;
        }

        /// <summary>
        /// Older form with all the hours (at least two digits), two-digit minutes and seconds,
        /// followed by the hundredths after the point; 25 h 2 min 3.5 s gives "25:02:03.50".
        /// </summary>
        private string TimeSpanTo12String(TimeSpan span)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}:{2:00}.{3:00}",
                (int) span.TotalHours, span.Minutes, span.Seconds, span.Milliseconds / 10);                
        }

        /// <summary>
        /// Final store for most writes. The element must already exist, because the collection
        /// handlers create slots first, and it must not be read-only. The value must then pass its
        /// data-type check and its numeric range. For example, "1.2" for a zero-to-one element
        /// passes the decimal check but fails with DataModelElementValueOutOfRange, while "abc"
        /// fails with DataModelElementTypeMismatch.
        /// </summary>
        private string DoSetValue(string name, string val)
        {
            if (!fComponents.ContainsKey(name))
            {
                fLastError = ErrorCode.UndefinedDataModelElement;
                return "false";
            }

            CMIComponent c = fComponents[name];
            if (c.ReadStautus == ReadStatus.ReadOnly)
            {
                fLastError = ErrorCode.DataModelElementIsReadOnly;
                return "false";
            }

            string type = c.DataType;

            if (CheckDataTypeAndVocab(name, val, type))
            {
                double value;
                // Ranges are applied after the type check because CheckDataTypeAndVocab treats
                // every decimal variant the same.
                if (type == "CMIDecimalZeroToOne")
                {
                    if (!double.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out value) || value < 0 || value > 1)
                    {
                        fLastError = ErrorCode.DataModelElementValueOutOfRange;
                        return "false";
                    }
                }
                if (type == "CMIDecimalMinusOneToOne")
                {
                    if (!double.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out value) || value < -1 || value > 1)
                    {
                        fLastError = ErrorCode.DataModelElementValueOutOfRange;
                        return "false";
                    }
                }
                if (type == "CMIDecimalPositive")
                {
                    if (!double.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out value) || value < 0)
                    {
                        fLastError = ErrorCode.DataModelElementValueOutOfRange;
                        return "false";
                    }
                }

                c.Value = val;
                fLastError = ErrorCode.Success;
                return "true";
            }

            fLastError = ErrorCode.DataModelElementTypeMismatch;
            return "false";
        }

        /// <summary>
        /// Answers content's validity queries. Continue and previous come from the player's flags
        /// as lowercase "true" or "false"; choice asks the sequencer. Without the needed
        /// collaborator the answer is "unknown", and any other request is an undefined element.
        /// </summary>
        private string GetNavRequestValid(string name)
        {
            Debug.Assert(name.StartsWith("adl.nav.request_valid."));

            /// It can return three different types of things:
            /// true:    available
            /// false:   not available
            /// unknown: indeterminable
            ///
            /// Handle each type of navigation request element and
            /// ask the player for it's results.

            string request = name.Substring("adl.nav.request_valid.".Length);

            if (request == "continue")
            {
                fLastError = ErrorCode.Success;
                return (fPlayer == null) ? "unknown" : fPlayer.NextValid.ToString().ToLowerInvariant();
            }

            if (request == "previous")
            {
                fLastError = ErrorCode.Success;
                return (fPlayer == null) ? "unknown" : fPlayer.PreviousValid.ToString().ToLowerInvariant();
            }

            // A choice query still sets Success before returning "unknown", so content sees no
            // error for an indeterminate answer.
            if (request.StartsWith("choice.{target="))
            {
                fLastError = ErrorCode.Success;
                if (fSequencer == null)
                {
                    return "unknown";
                }

                // The target is the text after "choice.{target=", with closing braces and spaces
                // trimmed from both ends; "choice.{target=intro}" yields "intro".
                string targetId = request.Substring("choice.{target=".Length).Trim('}', ' ');
                if (string.IsNullOrEmpty(targetId))
                {
                    return "unknown";
                }

                bool forwardOnly;
                bool alwaysFlow;
                bool valid = fSequencer.CanChoose(targetId, out forwardOnly, out alwaysFlow);
                // A choice is reported valid only when the sequencer allows it, it is not
                // restricted to forward-only, and alwaysFlow is set; every other combination reads
                // "false".
                return (valid && !forwardOnly && alwaysFlow) ? "true" : "false";
            }

            fLastError = ErrorCode.UndefinedDataModelElement;
            return "";
        }

        /// <summary>
        /// Records a navigation request to be carried out at Terminate. Known keywords map directly
        /// to a request. A value ending in "choice" is a Choose request, and anything else fails
        /// with a type mismatch.
        /// </summary>
        private string SetNavRequest(string val)
        {
            // The pending request is cleared first, so a rejected value or "_none_" also cancels
            // an earlier request.
            fRequestOnTerminate = NavigationRequest.Unknown;
            fArgumentOnTerminate = null;
            /// First things first.  Set a new navigation request.  This will only be actually 
            /// followed on Termination so we can be sure to have enough of a session to
            /// finish it.
            switch (val)
            {
                case "continue":
                    fRequestOnTerminate = NavigationRequest.Continue;
                    break;
                case "previous":
                    fRequestOnTerminate = NavigationRequest.Previous;
                    break;
                case "exit":
                    fRequestOnTerminate = NavigationRequest.Exit;
                    break;
                case "exitAll":
                    fRequestOnTerminate = NavigationRequest.ExitAll;
                    break;
                case "abandon":
                    fRequestOnTerminate = NavigationRequest.Abandon;
                    break;
                case "abandonAll":
                    fRequestOnTerminate = NavigationRequest.AbandonAll;
                    break;
                case "suspendAll":
                    fRequestOnTerminate = NavigationRequest.SuspendAll;
                    break;
                case "_none_":
                    break;
                default:
                    // A Choose request may carry its target as "{target=X}choice"; plain "choice"
                    // leaves the target null.
                    if (val.EndsWith("choice"))
                    {
                        fRequestOnTerminate = NavigationRequest.Choose;

                        if (val.StartsWith("{target="))
                        {
                            // Keeps everything before the first "}" and cuts off the "{target="
                            // prefix, so "{target=intro}choice" stores "intro".
                            fArgumentOnTerminate = val.Substring(0, val.IndexOf("}")).
                                Substring("{target=".Length);
                        }
                    }
                    else
                    {
                        fLastError = ErrorCode.DataModelElementTypeMismatch;
                        return "false";
                    }
                    break;
            }

            fLastError = ErrorCode.Success;
            // The raw value is stored, so reading adl.nav.request returns what content last set
            // successfully.
            InternalSetValue("adl.nav.request", val);
            return "true";
        }


        /// comments from learners are weird.  These are a collection, but are dynamic.
        /// I mean, each instance object of a comment follows the _n pattern, but the
        /// collection expands dynamically as you write comments.  So we have to "create"
        /// new entries dynamically.  "Isn't this fun!"

        private string GetCommentsFromLearnerValue(string name)
        {
            // Reads one learner comment field. _children and _count are answered directly, and an
            // index at or beyond the count is a general get failure. Never-set fields read as "":
            // an unset comment gives GeneralGetFailure, and an unset location or timestamp gives
            // DataModelElementValueNotInitialized.
            if (name == "cmi.comments_from_learner._children" ||
                name == "cmi.comments_from_learner._count")
            {
                fLastError = ErrorCode.Success;
                return fComponents[name].Value;
            }

            if (!IsValidCommentsFromLearnerIndex(name, false))
            {
                fLastError = ErrorCode.GeneralGetFailure;
                return "";
            }

            if (fComponents.ContainsKey(name))
            {
                fLastError = ErrorCode.Success;
                string val = fComponents[name].Value;
                if (val == null)
                {
                    if (name.EndsWith(".comment"))
                    {
                        fLastError = ErrorCode.GeneralGetFailure;
                    }
                    else if (name.EndsWith(".location") || name.EndsWith(".timestamp"))
                    {
                        fLastError = ErrorCode.DataModelElementValueNotInitialized;
                    }
                   
                    val = "";
                }
                return val;
            }

            fLastError = ErrorCode.UndefinedDataModelElement;
            return "";
        }

        /// <summary>
        /// Writes a learner comment field. The index check may add the next slot, and DoSetValue
        /// then applies the field's type, such as CMITime for timestamp.
        /// </summary>
        private string SetCommentsFromLearnerValue(string name, string val)
        {
            if (name.Contains("._children") || name.Contains("._count"))
            {
                fLastError = ErrorCode.DataModelElementIsReadOnly;
                return "false";
            }

            if (!IsValidCommentsFromLearnerIndex(name, true))
            {
                fLastError = ErrorCode.GeneralSetFailure;
                return "false";
            }

            return DoSetValue(name, val);
        }

        /// <summary>
        /// Accepts an index below the current count. With create set, an index equal to the count
        /// is also accepted, and its slot is added at once, before the value is checked. For
        /// example, with a count of "2", ".1.comment" is valid, ".2.comment" creates slot 2 and
        /// makes the count "3", and ".4.comment" or ".-1.comment" fail.
        /// </summary>
        private bool IsValidCommentsFromLearnerIndex(string name, bool create)
        {
            string rule = name;
            if (name.StartsWith("cmi.comments_from_learner."))
            {
                rule = name.Substring("cmi.comments_from_learner.".Length);
            }

            int index;
            string[] parts = rule.Split('.');
            // A field segment must follow the index, so "cmi.comments_from_learner.0" alone fails.
            if (parts.Length > 1 && int.TryParse(parts[0], out index))
            {
                string prefix = "cmi.comments_from_learner." + parts[0] + ".";

                int size = int.Parse(fComponents["cmi.comments_from_learner._count"].Value,
                    CultureInfo.InvariantCulture);

                if (index > size - 1)
                {
                    if (index == size && create)
                    {
                        CreateCommentFromLearner(name, false);
                        return true;
                    }

                    return false;
                }

                if (index >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds the comment, location and timestamp fields for one index, all unset (null). Without
        /// force, only the next index (equal to the count) is created; with force, any index is.
        /// The count rises to index + 1 only when the index lies beyond it, so forcing index 5 at
        /// count 2 sets the count to "6" without creating slots 2 to 4.
        /// </summary>
        private void CreateCommentFromLearner(string name, bool force)
        {
            string rule = name;
            if (name.StartsWith("cmi.comments_from_learner."))
            {
                rule = name.Substring("cmi.comments_from_learner.".Length);
            }

            int index;
            string[] parts = rule.Split('.');
            if (parts.Length > 1 && int.TryParse(parts[0], out index))
            {
                string prefix = "cmi.comments_from_learner." + parts[0] + ".";

                int size = int.Parse(fComponents["cmi.comments_from_learner._count"].Value,
                    CultureInfo.InvariantCulture);

                if ((index > size - 1 || force) && (index == size || force))
                {

                    fComponents.Add(prefix + "comment",
                        new CMIComponent(prefix + "comment", null,
                        ReadStatus.Both, "CMILocalizedString"));

                    fComponents.Add(prefix + "location",
                        new CMIComponent(prefix + "location", null,
                        ReadStatus.Both, "CMIString255"));

                    fComponents.Add(prefix + "timestamp",
                        new CMIComponent(prefix + "timestamp", null,
                        ReadStatus.Both, "CMITime"));

                    if (index > size - 1)
                    {
                        fComponents["cmi.comments_from_learner._count"].Value =
                            (index + 1).ToString(CultureInfo.InvariantCulture);
                    }
                }
            }
        }

        /// <summary>
        /// Reads an LMS comment field by the same rules as the learner comments, except that any
        /// unset field reports DataModelElementValueNotInitialized.
        /// </summary>
        private string GetCommentsFromLmsValue(string name)
        {
            if (name == "cmi.comments_from_lms._children" ||
                name == "cmi.comments_from_lms._count")
            {
                fLastError = ErrorCode.Success;
                return fComponents[name].Value;
            }

            if (!IsValidCommentsFromLmsIndex(name, false))
            {
                fLastError = ErrorCode.GeneralGetFailure;
                return "";
            }

            if (fComponents.ContainsKey(name))
            {
                fLastError = ErrorCode.Success;
                string val = fComponents[name].Value;
                if (val == null)
                {
                    if (name.EndsWith(".comment") || name.EndsWith(".location") ||
                        name.EndsWith(".timestamp"))
                    {
                        fLastError = ErrorCode.DataModelElementValueNotInitialized;
                    }

                    val = "";
                }

                return val;
            }

            fLastError = ErrorCode.UndefinedDataModelElement;
            return "";
        }

        /// <summary>
        /// Same flow as the learner comment write, using the LMS collection's own count and slots.
        /// </summary>
        private string SetCommentsFromLmsValue(string name, string val)
        {
            if (name.Contains("._children") || name.Contains("._count"))
            {
                fLastError = ErrorCode.DataModelElementIsReadOnly;
                return "false";
            }

            if (!IsValidCommentsFromLmsIndex(name, true))
            {
                fLastError = ErrorCode.GeneralSetFailure;
                return "false";
            }

            return DoSetValue(name, val);
        }

        /// <summary>
        /// Same index rule as IsValidCommentsFromLearnerIndex, applied to the LMS comments count;
        /// with create set it also adds the next slot.
        /// </summary>
        private bool IsValidCommentsFromLmsIndex(string name, bool create)
        {
            string rule = name;
            if (name.StartsWith("cmi.comments_from_lms."))
            {
                rule = name.Substring("cmi.comments_from_lms.".Length);
            }

            int index;
            string[] parts = rule.Split('.');
            if (parts.Length > 1 && int.TryParse(parts[0], out index))
            {
                string prefix = "cmi.comments_from_lms." + parts[0] + ".";

                int size = int.Parse(fComponents["cmi.comments_from_lms._count"].Value,
                    CultureInfo.InvariantCulture);

                if (index > size - 1)
                {
                    if (index == size && create)
                    {
                        CreateCommentFromLms(name, false);
                        return true;
                    }

                    return false;
                }

                if (index >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same creation and count rules as CreateCommentFromLearner, but the fields are read-only
        /// to content; their values come from Load or InternalSetValue, which write directly.
        /// </summary>
        private void CreateCommentFromLms(string name, bool force)
        {
            string rule = name;
            if (name.StartsWith("cmi.comments_from_lms."))
            {
                rule = name.Substring("cmi.comments_from_lms.".Length);
            }

            int index;
            string[] parts = rule.Split('.');
            if (parts.Length > 1 && int.TryParse(parts[0], out index))
            {
                string prefix = "cmi.comments_from_lms." + parts[0] + ".";

                int size = int.Parse(fComponents["cmi.comments_from_lms._count"].Value,
                    CultureInfo.InvariantCulture);

                if ((index > size - 1 || force) && (index == size || force))
                {

                    fComponents.Add(prefix + "comment",
                        new CMIComponent(prefix + "comment", null,
                        ReadStatus.ReadOnly, "CMILocalizedString"));

                    fComponents.Add(prefix + "location",
                        new CMIComponent(prefix + "location", null,
                        ReadStatus.ReadOnly, "CMIString255"));

                    fComponents.Add(prefix + "timestamp",
                        new CMIComponent(prefix + "timestamp", null,
                        ReadStatus.ReadOnly, "CMITime"));

                    if (index > size - 1)
                    {
                        fComponents["cmi.comments_from_lms._count"].Value =
                            (index + 1).ToString(CultureInfo.InvariantCulture);
                    }
                }
            }
        }

        /// <summary>
        /// Reads an objective field. _children and _count are returned directly, and an
        /// out-of-range index is a general get failure. An unset id gives GeneralGetFailure; unset
        /// scores, progress measure and description give DataModelElementValueNotInitialized. Both
        /// statuses start as "unknown", so they always have a value.
        /// </summary>
        private string GetObjectiveValue(string name)
        {
            if (name == "cmi.objectives._children" ||
                name == "cmi.objectives._count")
            {
                fLastError = ErrorCode.Success;
                return fComponents[name].Value;
            }

            if (!IsValidObjectiveIndex(name, false))
            {
                fLastError = ErrorCode.GeneralGetFailure;
                return "";
            }

            if (fComponents.ContainsKey(name))
            {
                string val = fComponents[name].Value;
                fLastError = ErrorCode.Success;
                if (val == null)
                {
                    if (name.Contains(".score."))              // .score.scaled, .score.raw, .score.min, .score.max
                    {
                        fLastError = ErrorCode.DataModelElementValueNotInitialized;
                    }
                    else if (name.EndsWith(".progress_measure"))
                    {
                        fLastError = ErrorCode.DataModelElementValueNotInitialized;
                    }
                    else if (name.EndsWith(".description"))
                    {
                        fLastError = ErrorCode.DataModelElementValueNotInitialized;
                    }
                    else if (name.EndsWith(".id"))
                    {
                        fLastError = ErrorCode.GeneralGetFailure;
                    }
                    val = "";
                }
                return val;
            }

            fLastError = ErrorCode.UndefinedDataModelElement;
            return "";
        }

        /// <summary>
        /// Writes an objective field. Unlike the comment checks, the index check never creates a
        /// slot. Only after the dependency, uniqueness and type checks pass does CreateObjective
        /// add the next slot, and DoSetValue store the value. A score written to a new index
        /// therefore fails with DataModelDependencyNotEstablished, because that index has no id
        /// yet.
        /// </summary>
        private string SetObjectiveValue(string name, string val)
        {
            if (name.Contains("._children") || name.Contains("._count"))
            {
                fLastError = ErrorCode.DataModelElementIsReadOnly;
                return "false";
            }

            if (!IsValidObjectiveIndex(name, true))
            {
                fLastError = ErrorCode.GeneralSetFailure;
                return "false";
            }

            string id;
            // Score fields are looked up against the id of the objective that owns them, found by
            // cutting the name at ".score.".
            if (name.Contains(".score."))
            {
                id = name.Substring(0, name.IndexOf(".score.")) + ".id";
                if (!fComponents.ContainsKey(id) ||
                    string.IsNullOrEmpty(fComponents[id].Value))
                {
                    fLastError = ErrorCode.DataModelDependencyNotEstablished;
                    return "false";
                }
            }

            // Both status fields also require the objective's id to be set first.
            if (name.EndsWith(".success_status") ||
                name.EndsWith(".completion_status"))
            {
                id = name.Substring(0, name.LastIndexOf('.')) + ".id";
                if (!fComponents.ContainsKey(id) ||
                    string.IsNullOrEmpty(fComponents[id].Value))
                {
                    fLastError = ErrorCode.DataModelDependencyNotEstablished;
                    return "false";
                }
            }

            // The id must differ from every other objective's id, and in non-1.3 packages an id
            // that is already set may only be rewritten with the same text. For example, with
            // objective 0's id set to "obj1", setting objective 1's id to "obj1" fails with
            // GeneralSetFailure.
            if (name.EndsWith(".id"))
            {
                int index = 0;
                string prefix = "cmi.objectives.";
                string prop = prefix + index.ToString(CultureInfo.InvariantCulture) + ".id";

                // The walk covers indices 0, 1, 2 and so on, and stops at the first index with no
                // id entry.
                while (fComponents.ContainsKey(prop))
                {
                    if (prop == name)
                    {
                        // item is being set
                        /// if the id for this item has already been set, it has changed
                        if (!Is133())
                        {
                            string currentValue = fComponents[name].Value;
                            if (!string.IsNullOrEmpty(currentValue) && currentValue != val)
                            {
                                fLastError = ErrorCode.GeneralSetFailure;
                                return "false";
                            }
                        }
                    }
                    else if (fComponents[prop].Value == val)
                    {
                        fLastError = ErrorCode.GeneralSetFailure;
                        return "false";
                    }
                    ++index;
                    prop = prefix + index.ToString(CultureInfo.InvariantCulture) + ".id";
                }
            }

            // Pre-check type chosen from the name's last segment. DoSetValue later checks the
            // value again against the component's own stored type.
            string type = "CMIDecimalOrCMIBlank";
            if (name.EndsWith(".id"))
            {
                type = "CMIIdentifier";
            }
            else if (name.EndsWith(".success_status") || name.EndsWith(".completion_status"))
            {
                type = "CMIVocabularyStatus";
            }
            else if (name.EndsWith(".description"))
            {
                type = "CMILocalizedString";
            }
            else if (name.EndsWith(".progress_measure"))
            {
                type = "CMIString255";
            }
            else if (name.EndsWith(".score.scaled"))
            {
                type = "CMIDecimalMinusOneToOne";
            }

            if (!CheckDataTypeAndVocab(name, val, type))
            {
                fLastError = ErrorCode.DataModelElementTypeMismatch;
                return "false";
            }

            // Creates the slot only when the index equals the count and does nothing for an
            // existing index. The slot must exist before DoSetValue, which rejects unknown names.
            CreateObjective(name, false);

            return DoSetValue(name, val);
        }

        /// <summary>
        /// Same index rule as the comment checks, but with no side effects: an index below the
        /// count, or one equal to it when create is set. Adding the slot is left to the caller.
        /// </summary>
        private bool IsValidObjectiveIndex(string name, bool create)
        {
            string rule = name;
            if (name.StartsWith("cmi.objectives."))
            {
                rule = name.Substring("cmi.objectives.".Length);
            }

            int index;
            string[] parts = rule.Split('.');
            if (parts.Length > 1 && int.TryParse(parts[0], out index))
            {
                string prefix = "cmi.objectives." + parts[0] + ".";

                int size = int.Parse(fComponents["cmi.objectives._count"].Value,
                    CultureInfo.InvariantCulture);

                if (index > size - 1)
                {
                    if (index == size && create)
                    {
                        return true;
                    }

                    return false;
                }

                if (index >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds all fields of one objective: the id, scores, description and progress measure
        /// unset, both statuses "unknown", and a read-only score._children list. The count handling
        /// matches CreateCommentFromLearner, including forced creation at any index during Load.
        /// </summary>
        private void CreateObjective(string name, bool force)
        {
            string rule = name;
            if (name.StartsWith("cmi.objectives."))
            {
                rule = name.Substring("cmi.objectives.".Length);
            }

            int index;
            string[] parts = rule.Split('.');
            if (parts.Length > 1 && int.TryParse(parts[0], out index))
            {
                string prefix = "cmi.objectives." + parts[0] + ".";

                int size = int.Parse(fComponents["cmi.objectives._count"].Value,
                    CultureInfo.InvariantCulture);

                if ((index > size - 1 || force) && (index == size || force))
                {

                    fComponents.Add(prefix + "id",
                        new CMIComponent(prefix + "id", null, 
                        ReadStatus.Both, "CMIIdentifier"));

                    fComponents.Add(prefix + "success_status",
                        new CMIComponent(prefix + "success_status", 
                        "unknown", ReadStatus.Both, "CMIVocabularyStatus"));

                    fComponents.Add(prefix + "completion_status",
                        new CMIComponent(prefix + "completion_status", 
                        "unknown", ReadStatus.Both, "CMIVocabularyStatus"));

                    fComponents.Add(prefix + "description",
                        new CMIComponent(prefix + "description", null,
                        ReadStatus.Both, "CMILocalizedString"));

                    fComponents.Add(prefix + "progress_measure",
                        new CMIComponent(prefix + "progress_measure", 
                        null, ReadStatus.Both, "CMIDecimalZeroToOne"));

                    fComponents.Add(prefix + "score._children",
                        new CMIComponent(prefix + "score._children", 
                        "scaled,min,max,raw", ReadStatus.ReadOnly, "CMIString255"));

                    fComponents.Add(prefix + "score.scaled",
                        new CMIComponent(prefix + "score.scaled", null,
                        ReadStatus.Both, "CMIDecimalMinusOneToOne"));

                    fComponents.Add(prefix + "score.raw",
                        new CMIComponent(prefix + "score.raw", null, 
                        ReadStatus.Both, "CMIDecimalOrCMIBlank"));

                    fComponents.Add(prefix + "score.max",
                        new CMIComponent(prefix + "score.max", null, 
                        ReadStatus.Both, "CMIDecimalOrCMIBlank"));

                    fComponents.Add(prefix + "score.min",
                        new CMIComponent(prefix + "score.min", null, 
                        ReadStatus.Both, "CMIDecimalOrCMIBlank"));

                    if (index > size - 1)
                    {
                        fComponents["cmi.objectives._count"].Value =
                            (index + 1).ToString(CultureInfo.InvariantCulture);
                    }
                }
            }
        }

        /// <summary>
        /// Reads an interaction field. After the index check, correct_responses and objectives
        /// names go to their sub-collection readers. The id is created as "", so an id read
        /// succeeds before one is set; other unset fields read as "" with
        /// DataModelElementValueNotInitialized.
        /// </summary>
        private string GetInteractionValue(string name)
        {
            if (name == "cmi.interactions._children" ||
                name == "cmi.interactions._count")
            {
                fLastError = ErrorCode.Success;
                return fComponents[name].Value;
            }

            if (!IsValidInteractionIndex(name, false))
            {
                fLastError = ErrorCode.GeneralGetFailure;
                return "";
            }

            if (name.Contains(".correct_responses."))
            {
                return GetCorrectResponsesInteractionValue(name);
            }

            if (name.Contains(".objectives."))
            {
                return GetObjectivesInteractionValue(name);
            }

            if (fComponents.ContainsKey(name))
            {
                fLastError = ErrorCode.Success;
                string val = fComponents[name].Value;
                if (val == null)
                {
                    if (name.EndsWith(".type"))
                    {
                        fLastError = ErrorCode.DataModelElementValueNotInitialized;
                    }
                    else if (name.EndsWith(".timestamp"))
                    {
                        fLastError = ErrorCode.DataModelElementValueNotInitialized;
                    }
                    else if (name.EndsWith(".learner_response"))
                    {
                        fLastError = ErrorCode.DataModelElementValueNotInitialized;
                    }
                    else if (name.EndsWith(".result"))
                    {
                        fLastError = ErrorCode.DataModelElementValueNotInitialized;
                    }
                    else if (name.EndsWith(".latency"))
                    {
                        fLastError = ErrorCode.DataModelElementValueNotInitialized;
                    }
                    else if (name.EndsWith(".description"))
                    {
                        fLastError = ErrorCode.DataModelElementValueNotInitialized;
                    }
                    else if (name.EndsWith(".weighting"))
                    {
                        fLastError = ErrorCode.DataModelElementValueNotInitialized;
                    }
                    
                    val = "";
                }
                return val;
            }

            fLastError = ErrorCode.UndefinedDataModelElement;
            return "";
        }

        /// <summary>
        /// Writes an interaction field. Sub-collection names go to their own writers. Other fields
        /// need the interaction's id to be set first, and learner_response also needs the type,
        /// because its format is checked against that type. The slot is then created if it is new,
        /// and DoSetValue checks and stores the value.
        /// </summary>
        private string SetInteractionValue(string name, string val)
        {
            if (name.Contains("._children") || name.Contains("._count"))
            {
                fLastError = ErrorCode.DataModelElementIsReadOnly;
                return "false";
            }

            if (!IsValidInteractionIndex(name, true))
            {
                fLastError = ErrorCode.GeneralSetFailure;
                return "false";
            }

            if (name.Contains(".correct_responses."))
            {
                return SetCorrectResponsesInteractionValue(name, val);
            }

            if (name.Contains(".objectives."))
            {
                return SetObjectivesInteractionValue(name, val);
            }

            string id;
            if (name.EndsWith(".type") || name.EndsWith(".timestamp") ||
                name.EndsWith(".timestamp") || name.EndsWith(".result") ||
                name.EndsWith(".latency") || name.EndsWith(".description") ||
                name.EndsWith(".weighting"))
            {
                id = name.Substring(0, name.LastIndexOf('.')) + ".id";
                if (!fComponents.ContainsKey(id) ||
                    string.IsNullOrEmpty(fComponents[id].Value))
                {
                    fLastError = ErrorCode.DataModelDependencyNotEstablished;
                    return "false";
                }
            }

            else if (name.EndsWith(".learner_response"))
            {
                id = name.Substring(0, name.LastIndexOf('.')) + ".id";
                if (!fComponents.ContainsKey(id) ||
                    string.IsNullOrEmpty(fComponents[id].Value))
                {
                    fLastError = ErrorCode.DataModelDependencyNotEstablished;
                    return "false";
                }

                // The type must be present because CheckCMIFeedback, reached through DoSetValue,
                // picks the response syntax by interaction type.
                string learner_response_id = name.Substring(0, name.LastIndexOf('.')) + ".type";
                if (!fComponents.ContainsKey(learner_response_id) ||
                    string.IsNullOrEmpty(fComponents[learner_response_id].Value))
                {
                    fLastError = ErrorCode.DataModelDependencyNotEstablished;
                    return "false";
                }
            }

            // Only an index equal to the count creates a slot; setting a field of an existing
            // interaction adds nothing.
            CreateInteraction(name, false);

            return DoSetValue(name, val);
        }

        /// <summary>
        /// Same check-only index rule as IsValidObjectiveIndex, applied to the interactions count.
        /// </summary>
        private bool IsValidInteractionIndex(string name, bool create)
        {
            string rule = name;
            if (name.StartsWith("cmi.interactions."))
            {
                rule = name.Substring("cmi.interactions.".Length);
            }

            int index;
            string[] parts = rule.Split('.');
            if (parts.Length > 1 && int.TryParse(parts[0], out index))
            {
                string prefix = "cmi.interactions." + parts[0] + ".";

                int size = int.Parse(fComponents["cmi.interactions._count"].Value,
                    CultureInfo.InvariantCulture);

                if (index > size - 1)
                {
                    if (index == size && create)
                    {
                        return true;
                    }

                    return false;
                }

                if (index >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds one interaction: the id as "", the other fields unset, and two sub-collection
        /// counts set to "0". A slot is created when the index equals the count or when forced, unless
        /// that interaction's id already exists, and the count rises to index + 1 only if the index
        /// lies beyond it.
        /// </summary>
        private void CreateInteraction(string name, bool force)
        {
            string rule = name;
            if (name.StartsWith("cmi.interactions."))
            {
                rule = name.Substring("cmi.interactions.".Length);
            }

            int index;
            string[] parts = rule.Split('.');
            if (parts.Length > 1 && int.TryParse(parts[0], out index))
            {
                string prefix = "cmi.interactions." + parts[0] + ".";

                int size = int.Parse(fComponents["cmi.interactions._count"].Value,
                    CultureInfo.InvariantCulture);

                if ((index == size || force) && !fComponents.ContainsKey(prefix + "id"))
                {
                    fComponents.Add(prefix + "id",
                    new CMIComponent(prefix + "id", "", ReadStatus.Both, "CMIIdentifier"));

                    fComponents.Add(prefix + "type",
                        new CMIComponent(prefix + "type", null, ReadStatus.Both, "CMIVocabularyInteraction"));

                    fComponents.Add(prefix + "timestamp",
                        new CMIComponent(prefix + "timestamp", null, ReadStatus.Both, "CMITime"));

                    fComponents.Add(prefix + "weighting",
                        new CMIComponent(prefix + "weighting", null, ReadStatus.Both, "CMIDecimal"));

                    fComponents.Add(prefix + "learner_response",
                        new CMIComponent(prefix + "learner_response", null, ReadStatus.Both, "CMIFeedback"));

                    fComponents.Add(prefix + "result",
                        new CMIComponent(prefix + "result", null, ReadStatus.Both, "CMIVocabularyResult"));

                    fComponents.Add(prefix + "latency",
                        new CMIComponent(prefix + "latency", null, ReadStatus.Both, "CMITimespan"));

                    fComponents.Add(prefix + "description",
                        new CMIComponent(prefix + "description", null, ReadStatus.Both, "CMILocalizedString"));

                    // The sub-collection index checks read these per-interaction counts; if they
                    // are absent, that interaction has never been created.
                    fComponents.Add(prefix + "objectives._count",
                        new CMIComponent(prefix + "objectives._count", "0", ReadStatus.ReadOnly, "CMIInteger"));

                    fComponents.Add(prefix + "correct_responses._count",
                        new CMIComponent(prefix + "correct_responses._count", "0", ReadStatus.ReadOnly, "CMIInteger"));

                    if (index > size - 1)
                    {
                        fComponents["cmi.interactions._count"].Value =
                            (index + 1).ToString(CultureInfo.InvariantCulture);
                    }
                }
            }
        }

        /// <summary>
        /// Reads an interaction objective id. The count entry is returned directly, and an unset id
        /// reads as "" with GeneralGetFailure.
        /// </summary>
        private string GetObjectivesInteractionValue(string name)
        {
            if (name.EndsWith(".objectives._count"))
            {
                fLastError = ErrorCode.Success;
                return fComponents[name].Value;
            }

            if (!IsValidObjectivesInteractionIndex(name, false))
            {
                fLastError = ErrorCode.GeneralGetFailure;
                return "";
            }

            if (fComponents.ContainsKey(name))
            {
                string val = fComponents[name].Value;
                fLastError = ErrorCode.Success;
                if (val == null)
                {
                    if (name.EndsWith(".id"))
                    {
                        fLastError = ErrorCode.GeneralGetFailure;
                    }
                    val = "";
                }

                return val;
            }

            fLastError = ErrorCode.UndefinedDataModelElement;
            return "";
        }

        /// <summary>
        /// Writes an interaction objective id. The parent interaction must have an id, and the new
        /// id must differ from the other ids in the same interaction's objectives list; ids in
        /// other interactions are not compared. For example, with
        /// "cmi.interactions.0.objectives.0.id" set to "o1", writing "o1" to objectives.1.id fails.
        /// </summary>
        private string SetObjectivesInteractionValue(string name, string val)
        {
            if (name.EndsWith(".objectives._count"))
            {
                fLastError = ErrorCode.DataModelElementIsReadOnly;
                return "false";
            }

            if (!IsValidObjectivesInteractionIndex(name, true))
            {
                fLastError = ErrorCode.GeneralSetFailure;
                return "false";
            }

            if (name.Contains(".objectives.") && name.EndsWith(".id"))
            {
                string id = name.Substring(0, name.IndexOf(".objectives.")) + ".id";
                if (!fComponents.ContainsKey(id) ||
                    string.IsNullOrEmpty(fComponents[id].Value))
                {
                    fLastError = ErrorCode.DataModelDependencyNotEstablished;
                    return "false";
                }

                int index = 0;
                string prefix = name.Substring(0, name.IndexOf(".objectives.")) + ".objectives.";
                string prop = prefix + index.ToString(CultureInfo.InvariantCulture) + ".id";

                while (fComponents.ContainsKey(prop))
                {
                    if (prop != name)
                    {
                        if (fComponents[prop].Value == val)
                        {
                            fLastError = ErrorCode.GeneralSetFailure;
                            return "false";

                        }
                    }
                    ++index;
                    prop = prefix + index.ToString(CultureInfo.InvariantCulture) + ".id";
                }
            }

            // Adds the next objective slot when the index equals that interaction's objectives
            // count; DoSetValue then checks the identifier syntax.
            CreateObjectivesInteraction(name, false);

            return DoSetValue(name, val);
        }

        /// <summary>
        /// Parses "N.objectives.M.field" after the interactions prefix. N and the literal
        /// "objectives" are checked, and the reused out variable means the range test applies to M
        /// against interaction N's objectives count, which is 0 if N was never created. A field
        /// must follow M, as in "cmi.interactions.0.objectives.1.id".
        /// </summary>
        private bool IsValidObjectivesInteractionIndex(string name, bool create)
        {
            string rule = name;
            if (name.StartsWith("cmi.interactions."))
            {
                rule = name.Substring("cmi.interactions.".Length);
            }

            int index;
            string[] parts = rule.Split('.');
            if (parts.Length > 3 &&
                int.TryParse(parts[0], out index) &&
                parts[1] == "objectives" &&
                int.TryParse(parts[2], out index))
            {
                string prefix = "cmi.interactions." + parts[0] + ".objectives." + parts[2] + ".";

                int size = 0;
                if (fComponents.ContainsKey("cmi.interactions." + parts[0] + ".objectives._count"))
                {
                    size = int.Parse(fComponents["cmi.interactions." + parts[0] + ".objectives._count"].Value,
                    CultureInfo.InvariantCulture);
                }

                if (index > size - 1)
                {
                    if (index == size && create)
                    {
                        return true;
                    }

                    return false;
                }

                if (index >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds one objective id slot under interaction N, creating interaction N first if its
        /// count entry is missing. The count handling matches the other creators.
        /// </summary>
        private void CreateObjectivesInteraction(string name, bool force)
        {
            string rule = name;
            if (name.StartsWith("cmi.interactions."))
            {
                rule = name.Substring("cmi.interactions.".Length);
            }

            int index;
            string[] parts = rule.Split('.');
            if (parts.Length > 3 &&
                int.TryParse(parts[0], out index) &&
                parts[1] == "objectives" &&
                int.TryParse(parts[2], out index))
            {
                string prefix = "cmi.interactions." + parts[0] + ".objectives." + parts[2] + ".";

                if (!fComponents.ContainsKey("cmi.interactions." + parts[0] + ".objectives._count"))
                {
                    CreateInteraction(name, force);
                }
                int size = int.Parse(fComponents["cmi.interactions." + parts[0] + ".objectives._count"].Value,
                    CultureInfo.InvariantCulture);

                if ((index > size - 1 || force) && (index == size || force))
                {
                    fComponents.Add(prefix + "id",
                        new CMIComponent(prefix + "id", null, ReadStatus.Both, "CMIIdentifier"));
                 
                    if (index > size - 1)
                    {
                        fComponents["cmi.interactions." + parts[0] + ".objectives._count"].Value =
                            (index + 1).ToString(CultureInfo.InvariantCulture);
                    }
                }
            }
        }

        /// <summary>
        /// Reads a correct-response pattern. The count is returned directly, and an unset pattern
        /// reads as "" with GeneralGetFailure.
        /// </summary>
        private string GetCorrectResponsesInteractionValue(string name)
        {
            if (name.EndsWith(".correct_responses._count"))
            {
                fLastError = ErrorCode.Success;
                return fComponents[name].Value;
            }

            if (!IsValidCorrectResponsesInteractionIndex(name, false))
            {
                fLastError = ErrorCode.GeneralGetFailure;
                return "";
            }

            if (fComponents.ContainsKey(name))
            {
                string val = fComponents[name].Value;
                fLastError = ErrorCode.Success;
                if (val == null)
                {
                    if (name.EndsWith(".pattern"))
                    {
                        fLastError = ErrorCode.GeneralGetFailure;
                    }
                    val = "";
                }

                return val;
            }

            fLastError = ErrorCode.UndefinedDataModelElement;
            return "";
        }

        /// <summary>
        /// Writes a correct-response pattern. The interaction needs an id and a type. Single-answer
        /// types (true-false, likert, numeric, other) accept only index 0. Choice, multiple-choice
        /// and sequencing reject a pattern equal to one already stored. Finally the pattern must
        /// fit the interaction's type.
        /// </summary>
        private string SetCorrectResponsesInteractionValue(string name, string val)
        {
            if (name.EndsWith(".correct_responses._count"))
            {
                fLastError = ErrorCode.DataModelElementIsReadOnly;
                return "false";
            }

            if (!IsValidCorrectResponsesInteractionIndex(name, true))
            {
                fLastError = ErrorCode.GeneralSetFailure;
                return "false";
            }

            if (name.Contains(".correct_responses.") && name.EndsWith(".pattern"))
            {
                // must have an id set
                string id = name.Substring(0, name.IndexOf(".correct_responses.")) + ".id";
                if (!fComponents.ContainsKey(id) ||
                    string.IsNullOrEmpty(fComponents[id].Value))
                {
                    fLastError = ErrorCode.DataModelDependencyNotEstablished;
                    return "false";
                }

                string type = name.Substring(0, name.IndexOf(".correct_responses.")) + ".type";
                if (!fComponents.ContainsKey(type) ||
                    string.IsNullOrEmpty(fComponents[type].Value))
                {
                    fLastError = ErrorCode.DataModelDependencyNotEstablished;
                    return "false";
                }

                // GetValue on the type also resets fLastError; DoSetValue overwrites it again at
                // the end.
                switch (GetValue(type))
                {
                    case "true-false":
                    case "likert":
                    case "numeric":
                    case "other":
                        int index;
                        // Segment 4 of "cmi.interactions.N.correct_responses.M.pattern" is M, the
                        // response index, so a numeric interaction rejects
                        // "...correct_responses.1.pattern".
                        if (int.TryParse(name.Split('.')[4], out index))
                        {
                            if (index != 0)
                            {
                                fLastError = ErrorCode.GeneralSetFailure;
                                return "false";

                            }

                        }

                        else
                        {
                            fLastError = ErrorCode.GeneralSetFailure;
                            return "false";

                        }

                        break;
                    case "choice":
                    case "multiple-choice":
                    case "sequencing":
                        // Walks patterns 0, 1, 2 and so on while they exist, comparing each one
                        // other than the pattern being set with the new value.
                        index = 0;
                        string prefix = name.Substring(0, name.IndexOf(".correct_responses.")) + ".correct_responses.";
                        string prop = prefix + index.ToString(CultureInfo.InvariantCulture) + ".pattern";

                        while (fComponents.ContainsKey(prop))
                        {
                            if (prop != name)
                            {
                                if (fComponents[prop].Value == val)
                                {
                                    fLastError = ErrorCode.GeneralSetFailure;
                                    return "false";
                                }

                            }
                            ++index;
                            prop = prefix + index.ToString(CultureInfo.InvariantCulture) + ".pattern";
                        }


                        break;
                }

                if (!CheckDataTypeAndVocab(name, val, "CMIFeedback"))
                {
                    fLastError = ErrorCode.DataModelElementTypeMismatch;
                    return "false";
                }
            }

            // Adds the pattern slot only for the next index; DoSetValue then runs the feedback
            // check again against the stored CMIFeedback type.
            CreateCorrectResponsesInteraction(name, false);

            return DoSetValue(name, val);
        }

        /// <summary>
        /// Same parse and range rule as the interaction objectives check, applied to interaction
        /// N's correct_responses count.
        /// </summary>
        private bool IsValidCorrectResponsesInteractionIndex(string name, bool create)
        {
            string rule = name;
            if (name.StartsWith("cmi.interactions."))
            {
                rule = name.Substring("cmi.interactions.".Length);
            }

            int index;
            string[] parts = rule.Split('.');
            if (parts.Length > 3 &&
                int.TryParse(parts[0], out index) &&
                parts[1] == "correct_responses" &&
                int.TryParse(parts[2], out index))
            {
                string prefix = "cmi.interactions." + parts[0] + ".correct_responses." + parts[2] + ".";

                int size = 0;
                if (fComponents.ContainsKey("cmi.interactions." + parts[0] + ".correct_responses._count"))
                {
                    size = int.Parse(fComponents["cmi.interactions." + parts[0] + ".correct_responses._count"].Value,
                    CultureInfo.InvariantCulture);
                }

                if (index > size - 1)
                {
                    if (index == size && create)
                    {
                        return true;
                    }

                    return false;
                }

                if (index >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds the pattern field at the next index, creating interaction N first if its count
        /// entry is missing. Without force, only the index equal to the count is added; Load forces
        /// the saved indexes.
        /// </summary>
        private void CreateCorrectResponsesInteraction(string name, bool force)
        {
            string rule = name;
            if (name.StartsWith("cmi.interactions."))
            {
                rule = name.Substring("cmi.interactions.".Length);
            }

            int index;
            string[] parts = rule.Split('.');
            if (parts.Length > 3 &&
                int.TryParse(parts[0], out index) &&
                parts[1] == "correct_responses" &&
                int.TryParse(parts[2], out index)) // pattern
            {
                string prefix = "cmi.interactions." + parts[0] + ".correct_responses." + parts[2] + ".";

                if (!fComponents.ContainsKey("cmi.interactions." + parts[0] + ".correct_responses._count"))
                {
                    CreateInteraction(name, false);
                }
                int size = int.Parse(fComponents["cmi.interactions." + parts[0] + ".correct_responses._count"].Value,
                    CultureInfo.InvariantCulture);

                if (index > size - 1 || force)
                {
                    if (index == size || force)
                    {
                        fComponents.Add(prefix + "pattern",
                            new CMIComponent(prefix + "pattern", null, ReadStatus.Both, "CMIFeedback"));

                        if (index > size - 1)
                        {
                            fComponents["cmi.interactions." + parts[0] + ".correct_responses._count"].Value =
                                (index + 1).ToString(CultureInfo.InvariantCulture);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends a value to the checker for its data type name. All decimal variants share
        /// CheckCMIDecimal here, and their ranges are applied afterwards in DoSetValue. A type name
        /// not listed passes without a check.
        /// </summary>
        private bool CheckDataTypeAndVocab(string name, string val, string datatype)
        {
            switch (datatype)
            {
                case "CMIBlank":
                    return CheckCMIBlank(val);

                case "CMIBoolean":
                    return CheckCMIBoolean(val);

                case "CMIDecimalZeroToOne":
                case "CMIDecimalMinusOneToOne":
                case "CMIDecimalPositive":
                case "CMIDecimal":
                    return CheckCMIDecimal(val);

                case "CMIFeedback":
                    return CheckCMIFeedback(name, val);

                case "CMIIdentifier":
                    return CheckCMIIdentifier(val);

                case "CMIInteger":
                    return CheckCMIInteger(val);

                case "CMISInteger":
                    return CheckCMISInteger(name, val);

                case "CMIString255":
                    return CheckCMIString255(val);

                case "CMIString4096":
                    return CheckCMIString4096(val);

                case "CMITime":
                    return CheckCMITime(val);

                case "CMITimespan":
                    return CheckCMITimespan(val);

                case "CMIVocabularyCredit":
                    return CheckCMIVocabularyCredit(val);

                case "CMIVocabularyStatus":
                    return CheckCMIVocabularyStatus(name, val);

                case "CMIVocabularyEntry":
                    return CheckCMIVocabularyEntry(val);

                case "CMIVocabularyMode":
                    return CheckCMIVocabularyMode(val);

                case "CMIVocabularyExit":
                    return CheckCMIVocabularyExit(val);

                case "CMIVocabularyTimeLimitAction":
                    return CheckCMIVocabularyTimeLimitAction(val);

                case "CMIVocabularyInteraction":
                    return CheckCMIVocabularyInteraction(val);

                case "CMIVocabularyResult":
                    return CheckCMIVocabularyResult(val);

                case "CMIDecimalOrCMIBlank":
                    return CheckCMIDecimalOrCMIBlank(val);

                case "CMILocalizedString":
                    return CheckCMILocalizedString(val);

                case "CMILanguage":
                    return CheckCMILanguage(val);
            }

            return true;
        }

        private bool CheckCMILanguage(string val)
        {
            // 1*3ALPHA [ "-" extlang ] ; Primary language
            // / 4*8ALPHA ; Reserved for future use
            // / ("i" / "x") "-" 1*8alphanum ; grandfathered or private use

            if (string.IsNullOrEmpty(val))
            {
                return true;
            }

            // Splits on '-'. The first subtag must be "i", "x", or two or three letters found,
            // case-insensitively, in the code lists; "en" is looked up as "en," in
            // fTwoLetterCodes. An empty value is accepted.
            string[] parts = val.Split('-');
            if (parts.Length < 1)
            {
                return false;
            }

            if (parts[0].Length != 2 &&
                parts[0].Length != 3 &&
                parts[0] != "i" &&
                parts[0] != "x")
            {
                return false;
            }
            else if (parts[0] != "i" && parts[0] != "x")
            {
                if (parts[0].Length == 2)
                {
                    if (!fTwoLetterCodes.Contains(parts[0].ToLowerInvariant() + ","))
                    {
                        return false;
                    }
                }

                if (parts[0].Length == 3)
                {
                    if (!fThreeLetterCodes.Contains(parts[0].ToLowerInvariant() + ","))
                    {
                        return false;
                    }
                }
            }

            // check extlang
            if (parts.Length > 1)
            {
                // Everything after the first hyphen counts as one extension; braces are trimmed
                // and it must be 2 to 8 characters. "en-US" passes, "en-" fails, and "en-US-x"
                // passes as the four-character "US-x".
                string extlang = val.Substring(val.IndexOf('-') + 1);
                extlang = extlang.Trim('{', '}');

                if (extlang.Length < 2 || extlang.Length > 8)
                {
                    return false;
                }
            }
            
            return true;
        }

        /// <summary>
        /// Accepts an optional "{lang=tag}" prefix. The tag must be non-empty and pass
        /// CheckCMILanguage, and the text after "}" is checked as a string. A value that opens with
        /// "{lang=" but has no "}" is checked whole as plain text.
        /// </summary>
        private bool CheckCMILocalizedString(string val)
        {
            string contents = val;
            if (val.StartsWith("{lang="))
            {
                int close = val.IndexOf("}");
                if (close != -1)
                {
                    string lang = val.Substring(0, close).Substring("{lang=".Length);
                    contents = val.Substring(close + 1);

                    if (string.IsNullOrEmpty(lang))
                    {
                        return false;
                    }

                    if (!CheckCMILanguage(lang))
                    {
                        return false;
                    }
                }
            }

            return CheckCMIString4096(contents);
        }

        /// <summary>
        /// Accepts an empty string or a decimal from 0 to 100 inclusive; "85" and "" pass, while
        /// "150" and "-1" fail.
        /// </summary>
        private bool CheckCMIDecimalOrCMIBlank(string val)
        {
            bool isBlank = CheckCMIBlank(val);
            bool isDecimal = CheckCMIDecimal(val);

            if (isBlank || isDecimal)
            {
                double value;
                if (double.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out value) && (value > 100 || value < 0))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A result is either a decimal or one of four words; older mode also accepts "wrong".
        /// </summary>
        private bool CheckCMIVocabularyResult(string val)
        {
            bool result = CheckCMIDecimal(val);
            if (result)
            {
                return true;
            }

            if (val == "correct" || val == "incorrect" ||
                val == "unanticipated" || val == "neutral")
            {
                return true;
            }
            else if (fVersion12 && val == "wrong")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The eleven interaction types; the same names drive CheckCMIFeedback and the
        /// correct-response rules.
        /// </summary>
        private bool CheckCMIVocabularyInteraction(string val)
        {
            if (val == "true-false" || val == "multiple-choice" ||
                val == "choice" || val == "fill-in" ||
                val == "long-fill-in" || val == "matching" ||
                val == "other" || val == "performance" ||
                val == "likert" || val == "sequencing" ||
                val == "numeric")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only these four comma-joined pairs are accepted, spelled exactly.
        /// </summary>
        private bool CheckCMIVocabularyTimeLimitAction(string val)
        {
            if (val == "exit,message" || val == "exit,no message" ||
                val == "continue,message" || val == "continue,no message")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Exit vocabulary, including empty; Terminate gives "suspend", "logout" and "time-out"
        /// special handling.
        /// </summary>
        private bool CheckCMIVocabularyExit(string val)
        {
            if (val == "time-out" || val == "suspend" ||
                val == "logout" || val == "normal" ||
                val == "")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Mode vocabulary; cmi.mode is read-only, so content writes are rejected before this check
        /// is reached.
        /// </summary>
        private bool CheckCMIVocabularyMode(string val)
        {
            if (val == "normal" || val == "review" || val == "browse")
            {
                return true;
            }

            return false;
        }

        private bool CheckCMIVocabularyEntry(string val)
        {
            if (val == "ab-initio" || val == "resume" || val == "")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Status vocabulary shared by the completion and success elements, so either one accepts
        /// any of the six words. Older mode adds "browsed". The name argument is not used.
        /// </summary>
        private bool CheckCMIVocabularyStatus(string name, string val)
        {
            if (val == "passed" || val == "completed" ||
                val == "failed" || val == "incomplete" ||
                val == "unknown" || val == "not attempted")
            {
                return true;
            }

            if ((fVersion12 && val == "browsed"))
            {
                return true;
            }

            return false;
        }

        private bool CheckCMIVocabularyCredit(string val)
        {
            if (val == "credit" || val == "no-credit")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Newer duration check: "P", then optional years, months and days, then optionally "T"
        /// with hours, minutes and seconds. Each number is a non-negative integer, and seconds
        /// allow up to two fraction digits. "P1DT2H30M5.25S" passes, "PT" fails on the empty time
        /// part, "PT1.5H" fails on the non-integer hours, and a bare "P" fails as it has no value.
        /// </summary>
        private bool CheckCMITimespan(string val)
        {
            if (fVersion12)
            {
                return Check12Timespan(val);
            }

            // previous 1.2 definition
            // ^\d{1,4}:[0-5][0-9]:[0-5][0-9](\.\d{1,2})?$

            // ^(?i:P(?=\d+(Y|M|D|H|S)))(\d+(?i:Y))?(\d+(?i:M))?(\d+(?i:D))?(T(?=\d+(H|M|S))(\d+(?i:H))?(\d+(?i:M))?((\d+(\.\d+)?|\.\d+)(?i:S))?)?$
            if (string.IsNullOrEmpty(val) || !val.StartsWith("P"))
            {
                return false;
            }

            val = val.Substring(1);
            if (string.IsNullOrEmpty(val))
            {
                return false;
            }

            // Splitting on 'T' separates the date designators from the time designators; a second
            // 'T' makes three parts and fails.
            string[] parts = val.Split('T');
            if (parts.Length < 1 || parts.Length > 2)
            {
                return false;
            }

            string date = parts[0];
            string time = string.Empty;
            if (parts.Length > 1)
            {
                time = parts[1];

                if (string.IsNullOrEmpty(time))
                {
                    return false;
                }
            }

            string num = string.Empty;

            // Date designators are consumed in the order Y, M, D, and whatever remains must be
            // empty, so "P1X" fails.
            int pos = date.IndexOf('Y');
            if (pos != -1)
            {
                num = date.Substring(0, pos);

                int value;
                if (string.IsNullOrEmpty(num) || !int.TryParse(num, out value) || value < 0)
                {
                    return false;
                }

                date = date.Substring(pos + 1);
            }

            pos = date.IndexOf('M');
            if (pos != -1)
            {
                num = date.Substring(0, pos);

                int value;
                if (string.IsNullOrEmpty(num) || !int.TryParse(num, out value) || value < 0)
                {
                    return false;
                }

                date = date.Substring(pos + 1);
            }

            pos = date.IndexOf('D');
            if (pos != -1)
            {
                num = date.Substring(0, pos);

                int value;
                if (string.IsNullOrEmpty(num) || !int.TryParse(num, out value) || value < 0)
                {
                    return false;
                }

                date = date.Substring(pos + 1);
            }

            if (!string.IsNullOrEmpty(date))
            {
                return false;
            }

            // time

            if (!string.IsNullOrEmpty(time))
            {
                // Time designators are consumed in the order H, M, S, each cutting its number off
                // the front of the remaining text.
                pos = time.IndexOf('H');
                if (pos != -1)
                {
                    num = time.Substring(0, pos);

                    int value;
                    if (string.IsNullOrEmpty(num) || !int.TryParse(num, out value) || value < 0)
                    {
                        return false;
                    }

                    time = time.Substring(pos + 1);
                }

                pos = time.IndexOf('M');
                if (pos != -1)
                {
                    num = time.Substring(0, pos);

                    int value;
                    if (string.IsNullOrEmpty(num) || !int.TryParse(num, out value) || value < 0)
                    {
                        return false;
                    }

                    time = time.Substring(pos + 1);
                }

                pos = time.IndexOf('S');
                if (pos != -1)
                {
                    num = time.Substring(0, pos);

                    int value;
                    if (string.IsNullOrEmpty(num))
                    {
                        return false;
                    }

                    // Seconds may have one decimal point; a second point makes three parts and
                    // fails.
                    string[] sparts = num.Split('.');
                    if (sparts.Length < 1 || sparts.Length > 2)
                    {
                        return false;
                    }

                    if (!int.TryParse(sparts[0], out value) || value < 0)
                    {
                        return false;
                    }

                    // Fractional seconds are limited to two digits, so "5.25S" passes and "5.125S"
                    // fails.
                    if ((sparts.Length > 1) && (!int.TryParse(sparts[1], out value) || value < 0 || sparts[1].Length > 2))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Older duration "hhhh:mm:ss[.ff]": one to four hour digits, exactly two digits each for
        /// minutes and seconds, both up to 59, and one or two fraction digits. "0001:30:05.5"
        /// passes; "1:5:05" fails on the one-digit minutes.
        /// </summary>
        private bool Check12Timespan(string val)
        {
            if (string.IsNullOrEmpty(val) || !val.Contains(":"))
            {
                return false;
            }

            string[] parts = val.Split(':');
            if (parts.Length != 3 || string.IsNullOrEmpty(parts[0]) ||
                string.IsNullOrEmpty(parts[1]) || string.IsNullOrEmpty(parts[2]))
            {
                return false;
            }

            // hours                                    
            int value;
            if (parts[0].Length > 4 || !int.TryParse(parts[0], out value) || value < 0)
            {
                return false;
            }

            // minutes
            if (parts[1].Length != 2 || !int.TryParse(parts[1], out value) || value < 0 || value > 59)
            {
                return false;
            }

            string[] seconds = parts[2].Split(new char[] { '.' });
            if (seconds.Length < 1 || seconds.Length > 2)
            {
                return false;
            }

            // seconds
            if (seconds[0].Length != 2 || !int.TryParse(seconds[0], out value) || value < 0 || value > 59)
            {
                return false;
            }

            // fractional seconds
            if (seconds.Length > 1 && 
                (seconds[1].Length < 1 || seconds[1].Length > 2 || !int.TryParse(seconds[1], out value) || value < 0))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Newer timestamp check for "YYYY[-MM[-DD[Thh[:mm[:ss[.ff[offset]]]]]]]", with the year
        /// from 1970 to 2038, the month from 1 to 12, the day from 1 to 31, and the usual time
        /// ranges. In older mode a timestamp is checked as an hh:mm:ss duration instead.
        /// </summary>
        private bool CheckCMITime(string val)
        {
            if (fVersion12)
            {
                return Check12Timespan(val);
            }

            //parse ^([0-9]{4}(-[0-9]{2}(-[0-9]{2}(T[0-9]{2}:[0-9]{2}(:[0-9]{2}(\.[0-9]{2})?)?([+\-][0-9]{2}:[0-9]{2})?)?)?)?)?$

            if (string.IsNullOrEmpty(val))
            {
                return false;
            }

            // At most one 'T' may separate date from time, and text ending in "T" fails on the
            // empty time part.
            string[] parts = val.Split('T');
            if (parts.Length > 2)
            {
                return false;
            }

            string date = parts[0];
            string time = string.Empty;
            if (parts.Length > 1)
            {
                time = parts[1];

                if (string.IsNullOrEmpty(time))
                {
                    return false;
                }
            }

            // date

            string[] sdate = date.Split('-');
            if (sdate.Length < 1 || sdate.Length > 3)
            {
                return false;
            }

            int value;
            // The year must be exactly four digits within 1970 to 2038; month and day, when
            // present, are exactly two digits.
            if (sdate[0].Length != 4 || !int.TryParse(sdate[0], out value) || value < 1970 || value > 2038)
            {
                return false;
            }

            if (sdate.Length > 1 && (sdate[1].Length != 2 || !int.TryParse(sdate[1], out value) || value < 1 || value > 12))
            {
                return false;
            }

            if (sdate.Length > 2 && (sdate[2].Length != 2 || !int.TryParse(sdate[2], out value) || value < 1 || value > 31))
            {
                return false;
            }
            
            // time

            if (!string.IsNullOrEmpty(time))
            {
                // Up to four colon parts are allowed, because an offset such as "+hh:mm" adds its
                // own colon.
                string[] stime = time.Split(':');
                if (stime.Length < 1 || stime.Length > 4)
                {
                    return false;
                }

                if (stime[0].Length != 2 || !int.TryParse(stime[0], out value) || value < 0 || value > 23)
                {
                    return false;
                }

                if (stime.Length > 1 && (stime[1].Length != 2 || !int.TryParse(stime[1], out value) || value < 0 || value > 59))
                {
                    return false;
                }

                if (stime.Length > 2)
                {
                    string[] ssec = stime[2].Split('.');
                    if (ssec.Length < 1 || ssec.Length > 2)
                    {
                        return false;
                    }

                    if (ssec[0].Length != 2 || !int.TryParse(ssec[0], out value) || value < 0 || value > 59)
                    {
                        return false;
                    }

                    if ((ssec.Length > 1))
                    {
                        // Splitting on ':' also cut an "+hh:mm" offset, so its minutes arrive as a
                        // fourth part and are rejoined. For "hh:mm:ss.ff+hh:mm" the parts are hh,
                        // mm, "ss.ff+hh" and mm, and milli becomes "ff+hh:mm" before the offset is
                        // split off at its sign. A trailing "Z" is dropped first.
                        string milli = ssec[1];
                        if (stime.Length > 3)
                        {
                            milli = milli + ":" + stime[3];
                        }

                        if (milli.EndsWith("Z"))
                        {
                            milli = milli.Substring(0, milli.Length - 1);
                        }

                        string offset = string.Empty;
                        int i = -1;
                        if (milli.Contains("+"))
                        {
                            i = milli.IndexOf('+');
                        }
                        else if (milli.Contains("-"))
                        {
                            i = milli.IndexOf('-');
                        }

                        if (i != -1)
                        {
                            offset = milli.Substring(i);
                            milli = milli.Substring(0, i);
                        }

                        // The text before the offset must be one or two digits of fractional
                        // seconds.
                        if (milli.Length < 1 || milli.Length > 2 || !int.TryParse(milli, out value))
                        {
                            return false;
                        }

                        if (!string.IsNullOrEmpty(offset))
                        {
                            if (!offset.StartsWith("+") && !offset.StartsWith("-"))
                            {
                                return false;
                            }

                            offset = offset.Substring(1);

                            string[] soffset = offset.Split(':');
                            if (soffset.Length < 1 || soffset.Length > 2)
                            {
                                return false;
                            }

                            if (soffset[0].Length != 2 || !int.TryParse(soffset[0], out value) || value < 0 || value > 23)
                            {
                                return false;
                            }

                            if (soffset.Length > 1 && (soffset[1].Length != 2 || !int.TryParse(soffset[1], out value) || value < 0 || value > 59))
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            return true;
        }

        private bool CheckCMIString4096(string val)
        {
            return true;
        }

        private bool CheckCMIString255(string val)
        {
            return true;
        }

        /// <summary>
        /// Signed integer from -32768 to 32768 inclusive; the three listed names get narrower
        /// ranges of -1 to 100, -100 to 100, and -1 to 1.
        /// </summary>
        private bool CheckCMISInteger(string name, string val)
        {
            int value;
            if (!int.TryParse(val, out value))
            {
                return false;
            }

            if (value >= -32768 && value <= 32768)
            {
                if (name == "cmi.student_preference.audio")
                {
                    if (value < -1 || value > 100)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                else if (name == "cmi.student_preference.speed")
                {
                    if (value < -100 || value > 100)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                else if (name == "cmi.student_preference.text")
                {
                    if (value < -1 || value > 1)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Non-negative integer up to 65536, as used by the _count entries.
        /// </summary>
        private bool CheckCMIInteger(string val)
        {
            int value;
            if (!int.TryParse(val, out value))
            {
                return false;
            }

            if (value >= 0 && value <= 65536)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Identifier check. An optional "urn:NID:" prefix is removed, and a "urn:" without a
        /// second colon fails. The rest must be 1 to 3999 characters with no space, tab, carriage
        /// return or line feed. "urn:x:abc" checks "abc"; "my id" fails.
        /// </summary>
        private bool CheckCMIIdentifier(string val)
        {
            char cr, ht, tb, sp;
            sp = ' ';
            tb = '\t';
            cr = '\r';
            ht = '\n';


            if (val.StartsWith("urn:"))
            {
                val = val.Substring("urn:".Length);
                int pos = val.IndexOf(":");
                if (pos == -1)
                {
                    return false;
                }

                val = val.Substring(pos + 1);
            }

            if (val.IndexOf(sp) == -1 && val.IndexOf(tb) == -1 && val.IndexOf(cr) == -1 && val.IndexOf(ht) == -1)
            {
                if (val.Length > 0 && val.Length < 4000)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Checks an interaction response or pattern against the owning interaction's type. The
        /// interaction index is segment 2 of the name; it must be below the interaction count, and
        /// that interaction must have a type. Both values are read through GetValue, which rewrites
        /// fLastError, so the caller sets it again afterwards.
        /// </summary>
        private bool CheckCMIFeedback(string name, string val)
        {
            /// if we aren't doing worse checking...
            /// ...we just return true. Oh well.

            if (!fLooseChecking)
            {
                string[] parts = name.Split('.');
                int index;
                if (!int.TryParse(parts[2], out index))
                    return false;

                string field = GetValue("cmi.interactions._count");
                int cnt;
                if (!int.TryParse(field, out cnt) || index >= cnt)
                    return false;

                string type_str = "cmi.interactions." + index + ".type";
                string type = GetValue(type_str);
                if (string.IsNullOrEmpty(type))
                    return false;

                // Names ending in ".pattern" use the pattern syntax for fill-in, long-fill-in,
                // numeric and performance; other types check patterns and responses the same way.
                bool pattern = name.EndsWith(".pattern");

                // verify that the response follows the given pattern
                switch (type)
                {
                    case "true-false":
                        return CheckTrueFalse(val);

                    case "choice":
                    case "multiple-choice":
                        return CheckChoice(val);

                    case "fill-in":
                        if (pattern)
                            return CheckFillInPattern(val);

                        return CheckFillIn(val);

                    case "long-fill-in":
                        if (pattern)
                            return CheckLongFillInPattern(val);

                        return CheckLongFillIn(val);

                    case "numeric":
                        if (pattern)
                            return CheckNumericPattern(val);

                        return CheckCMIDecimal(val);

                    case "likert":
                        return CheckLikert(val);

                    case "matching":
                        return CheckMatching(val);

                    case "performance":
                        if (pattern)
                            return CheckPerformancePattern(val);

                        return CheckPerformance(val);

                    case "sequencing":
                        return CheckSequencing(val);

                    case "other":
                        return CheckCMIString4096(val);

                    default:
                        return false;
                }
            }

            return true;

        }

        /// <summary>
        /// Range pattern "min[:]max", where an empty side means unbounded. "1[:]5" and "[:]5" pass;
        /// "5[:]1" fails because the lower bound exceeds the upper, and "5" fails for want of "[:]".
        /// </summary>
        private bool CheckNumericPattern(string val)
        {
            if (string.IsNullOrEmpty(val))
            {
                return false;
            }

            string[] parts = val.Split(new string[] {"[:]"}, StringSplitOptions.None);
            if (parts.Length < 2)
            {
                return false;
            }

            double lower = double.MinValue;
            double upper = double.MaxValue;

            if (!string.IsNullOrEmpty(parts[0]))
            {
                if (!CheckCMIDecimal(parts[0]))
                {
                    return false;
                }

                lower = double.Parse(parts[0], CultureInfo.InvariantCulture);
            }

            if (!string.IsNullOrEmpty(parts[1]))
            {
                if (!CheckCMIDecimal(parts[1]))
                {
                    return false;
                }

                upper = double.Parse(parts[1], CultureInfo.InvariantCulture);
            }

            return lower <= upper;
        }

        /// <summary>
        /// Strips an optional "{order_matters=true|false}" prefix, then checks the rest as a
        /// performance response.
        /// </summary>
        private bool CheckPerformancePattern(string val)
        {
            if (val.StartsWith("{order_matters="))
            {
                string order = val.Substring("{order_matters=".Length);
                order = order.Substring(0, order.IndexOf("}"));
                if (order != "true" && order != "false")
                {
                    return false;
                }

                val = val.Substring(val.IndexOf("}") + 1);
            }

            return CheckPerformance(val);
        }

        /// <summary>
        /// Performance responses are records separated by "[,]". Each record is "step[.]answer"
        /// with exactly one "[.]" and at least one non-empty side. An answer containing "[:]" is
        /// checked as a numeric range, so "s1[.]2[:]4[,]s2[.]yes" passes.
        /// </summary>
        private bool CheckPerformance(string val)
        {
            string[] choices = val.Split(new string[] { "[,]" }, StringSplitOptions.None);
            foreach (string c in choices)
            {
                string[] steps = c.Split(new string[] { "[.]" }, StringSplitOptions.None);
                if (steps.Length != 2 || (steps[0].Length == 0 && steps[1].Length == 0))
                {
                    return false;
                }

                if (steps[0].Length > 0 && !CheckCMIString255(steps[0]))
                {
                    return false;
                }

                if (steps[1].Length > 0)
                {
                    string[] measure = steps[1].Split(new string[] { "[:]" }, StringSplitOptions.None);
                    if (measure.Length < 1 || measure.Length > 2)
                    {
                        return false;
                    }

                    if (measure.Length == 2)
                    {
                        if (!CheckNumericPattern(steps[1]))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (!CheckCMIString255(measure[0]))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Matching responses are "source[.]target" pairs separated by "[,]". Both sides must be
        /// non-empty and use only letters, digits, commas and periods, checked through CheckLikert.
        /// "1[.]a[,]2[.]b" passes; "1[.]" fails.
        /// </summary>
        private bool CheckMatching(string val)
        {
            string[] pairs = val.Split(new string[] { "[,]" }, StringSplitOptions.None);
            foreach (string p in pairs)
            {
                if (string.IsNullOrEmpty(p))
                {
                    return false;
                }

                string[] items = p.Split(new string[] { "[.]" }, StringSplitOptions.None);
                if (items.Length != 2 || string.IsNullOrEmpty(items[0]) || string.IsNullOrEmpty(items[1]))
                {
                    return false;
                }

                if (!CheckLikert(items[0]) || !CheckLikert(items[1]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Sequencing responses are items of letters, digits, commas or periods joined by "[,]".
        /// The regular expression also matches an empty string, but the split then yields one empty
        /// item, so "" is rejected.
        /// </summary>
        private bool CheckSequencing(string val)
        {
            string pattern = "^((([a-z,A-Z,0-9,\\.])+\\[,\\])*([a-z,A-Z,0-9,\\.])+)?$";
            Regex r = new Regex(pattern);
            Match m = r.Match(val);
            if (m.Success)
            {
                string[] responses = val.Split(new string[] { "[,]" }, StringSplitOptions.None);
                foreach (string resp in responses)
                {
                    if (string.IsNullOrEmpty(resp) || !CheckCMIString255(resp))
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Choice responses use the same item syntax but accept the empty string and reject
        /// repeated items: "a[,]b" passes, "a[,]b[,]a" fails.
        /// </summary>
        private bool CheckChoice(string val)
        {
            string pattern = @"^((([a-z,A-Z,0-9,\.])+\[,\])*([a-z,A-Z,0-9,\.])+)?$";
            Regex r = new Regex(pattern);
            Match m = r.Match(val);
            if (m.Success)
            {
                string[] responses = val.Split(new string[] {"[,]"}, StringSplitOptions.None);
                List<string> found = new List<string>();
                foreach (string resp in responses)
                {
                    if (found.Contains(resp))
                    {
                        return false;
                    }

                    found.Add(resp);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Fill-in pattern: an optional "{case_matters=...}", then an optional
        /// "{order_matters=...}", in that order only and each true or false, followed by localized
        /// strings separated by "[,]", as in "{case_matters=true}{order_matters=false}cat[,]dog".
        /// </summary>
        private bool CheckFillInPattern(string val)
        {
            string param;
            if (val.StartsWith("{case_matters="))
            {
                param = val.Substring("{case_matters=".Length);
                param = param.Substring(0, param.IndexOf("}"));
                if (param != "true" && param != "false")
                {
                    return false;
                }

                val = val.Substring(val.IndexOf("}") + 1);
            }

            if (val.StartsWith("{order_matters="))
            {
                param = val.Substring("{order_matters=".Length);
                param = param.Substring(0, param.IndexOf("}"));
                if (param != "true" && param != "false")
                {
                    return false;
                }

                val = val.Substring(val.IndexOf("}") + 1);
            }

            return CheckFillIn(val);
        }

        /// <summary>
        /// Each part separated by "[,]" must be a valid localized string, so each part may carry
        /// its own "{lang=...}" prefix.
        /// </summary>
        private bool CheckFillIn(string val)
        {
            string[] localizedStrs = val.Split(new string[] { "[,]" }, StringSplitOptions.None);
            foreach (string localized in localizedStrs)
            {
                if (!CheckCMILocalizedString(localized))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Long fill-in pattern: each part separated by "[,]" may carry its own
        /// "{case_matters=...}" prefix before its localized text.
        /// </summary>
        private bool CheckLongFillInPattern(string val)
        {
            string[] spots = val.Split(new string[] { "[,]" }, StringSplitOptions.None);
            foreach (string s in spots)
            {
                string contents = s;
                if (s.StartsWith("{case_matters="))
                {
                    string param = s.Substring("{case_matters=".Length);
                    param = param.Substring(0, param.IndexOf("}"));
                    if (param != "true" && param != "false")
                    {
                        return false;
                    }

                    contents = s.Substring(s.IndexOf("}") + 1);                    
                }


                if (!CheckLongFillIn(contents))
                {
                    return false;
                }
            }

            return true;
        }

        private bool CheckLongFillIn(string val)
        {
            return CheckCMILocalizedString(val);
        }

        /// <summary>
        /// Accepts exactly these eight spellings; other case variants such as "True" fail.
        /// </summary>
        private bool CheckTrueFalse(string val)
        {
            if (val == "0" || val == "1" ||
                val == "t" || val == "f" ||
                val == "T" || val == "F" ||
                val == "true" || val == "false")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Empty, or made only of letters, digits, commas and periods.
        /// </summary>
        private bool CheckLikert(string val)
        {
            if (string.IsNullOrEmpty(val))
            {
                return true;
            }

            string pattern = @"^[a-z,A-Z,0-9,\.]*$";
            Regex r = new Regex(pattern);
            Match m = r.Match(val);
            if (m.Success)
            {
                return true;
            }

            return false;           
        }

        /// <summary>
        /// Invariant-culture decimal allowing surrounding whitespace, a sign and a decimal point,
        /// but no exponent or thousands separator. "-0.5" passes; "1e3" and "1,5" fail.
        /// </summary>
        private bool CheckCMIDecimal(string val)
        {
            double value;
            if (!double.TryParse(val,
                    NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
                    NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                    CultureInfo.InvariantCulture, out value) ||
                double.IsNaN(value))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only the lowercase words "true" and "false".
        /// </summary>
        private bool CheckCMIBoolean(string val)
        {
            if (val == "true" || val == "false")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only the empty string passes; null fails.
        /// </summary>
        private bool CheckCMIBlank(string val)
        {
            if (val != "")
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Maps a numeric code to its text. The cast accepts any integer, and values that match no
        /// listed code fall through to "Unknown Error Code".
        /// </summary>
        public static string GetErrorString(int error)
        {
            try
            {
                ErrorCode code = (ErrorCode)error;
                switch (code)
                {
                    case ErrorCode.Success: return "Success";
                    case ErrorCode.GeneralException: return "General Exception";

                    case ErrorCode.GeneralInitializationFailure: return "General Initialization Failure";
                    case ErrorCode.AlreadyInitialized: return "Already Initialized";
                    case ErrorCode.ContentInstanceTerminated: return "Content Instance Terminated";

                    case ErrorCode.GeneralTerminationFailure: return "General Termination Failure";
                    case ErrorCode.TerminationBeforeInitialization: return "Termination Before Initialization";
                    case ErrorCode.TerminationAfterTermination: return "Termination After Termination";

                    case ErrorCode.RetrieveDataBeforeInitialization: return "Retrieve Data Before Initialization";
                    case ErrorCode.RetrieveDataAfterTermination: return "Retrieve Data After Termination";

                    case ErrorCode.StoreDataBeforeInitialization: return "Store Data Before Initialization";
                    case ErrorCode.StoreDataAfterTermination: return "Store Data After Termination";

                    case ErrorCode.CommitBeforeInitialization: return "Commit Before Initialization";
                    case ErrorCode.CommitAfterTermination: return "Commit After Termination";

                    case ErrorCode.GeneralArgumentError: return "General Argument Error";
                    case ErrorCode.GeneralGetFailure: return "General Get Failure";
                    case ErrorCode.GeneralSetFailure: return "General Set Failure";
                    case ErrorCode.GeneralCommitFailure: return "General Commit Failure";

                    case ErrorCode.UndefinedDataModelElement: return "Undefined Data Model Element";
                    case ErrorCode.UnimplementedDataModelElement: return "Unimplemented Data Model Element";
                    case ErrorCode.DataModelElementValueNotInitialized: return "Data Model Element Value Not Initialized";
                    case ErrorCode.DataModelElementIsReadOnly: return "Data Model Element Is Read Only";
                    case ErrorCode.DataModelElementIsWriteOnly: return "Data Model Element Is Write Only";
                    case ErrorCode.DataModelElementTypeMismatch: return "Data Model Element Type Mismatch";
                    case ErrorCode.DataModelElementValueOutOfRange: return "Data Model Element Value Out Of Range";
                    case ErrorCode.DataModelDependencyNotEstablished: return "Data Model Dependency Not Established";
                    case ErrorCode.DataModelElementDoesNotHaveChildren: return "Data Model Element Does Not Have Children";
                    case ErrorCode.DataModelElementCannotHaveCount: return "Data Model Element Cannot Have Count";
                    case ErrorCode.DataModelElementCollectionSetOutOfOrder: return "Data Model Element Collection Set Out Of Order";
                    case ErrorCode.DataModelCollectionElementRequestOutOfRange: return "Data Model Collection Element Request Out Of Range";
                    case ErrorCode.DataModelElementNotSpecified: return "Data Model Element Not Specified";
                    case ErrorCode.UniqueIdentifierConstraintViolated: return "Unique Identifier Constraint Violated";

                    case ErrorCode.SmallestPermittedMaximumExceeded: return "Smallest Permitted Maximum Exceeded";
                    case ErrorCode.DataModelElementDoesNotHaveVersion: return "Data Model Element Does Not Have Version";
                }
            }
            catch
            {
            }
            return "Unknown Error Code";
        }


        /// NESTED CLASSES //////////////////////////////////////////////////////

        private static TraceSwitch sTraceSwitch =
            new TraceSwitch("SCORMDataModel", "Trace SCORM Data Model");

        /// <summary>
        /// Plain holder for one learner comment, with empty text and DateTime.MinValue as unset
        /// defaults.
        /// </summary>
        private class CommentsFromLearner {
            public string Comment = string.Empty;
            public string Location = string.Empty;
            public DateTime TimeStamp = DateTime.MinValue;
        }

        /// <summary>
        /// One data model element: a fixed name, data type and read/write status, the value it was
        /// created with, and the current value, which is the only part that can change. A null
        /// value means "never set" throughout the model.
        /// </summary>
        private class CMIComponent
        {
            private string fName;
            private string fValue;
            private string fDefaultValue;
            private ReadStatus fReadStatus;
            private string fDataType;

            /// These fields probably aren't all used (or even all necessary).
            /// The point here is to be as thorough as I can about model
            /// collection elements, which have read/write status and vocab
            /// datatypes.
            public CMIComponent(string name, string val, ReadStatus readStatus, string datatype)
            {
                fName = name;
                fValue = val;
                // The creation value is kept so Save can leave out elements still at it.
                fDefaultValue = val;
                fReadStatus = readStatus;
                fDataType = datatype;
            }

            public string Name
            { get { return fName; } }

            public string Value
            {
                get { return fValue; }
                set { fValue = value; }
            }

            public string DefaultValue
            { get { return fDefaultValue; } }

            /// <summary>
            /// ReadOnly makes DoSetValue refuse content writes, and WriteOnly makes GetValue refuse
            /// reads. Load and InternalSetValue write directly and ignore both.
            /// </summary>
            public ReadStatus ReadStautus
            { get { return fReadStatus; } }

            public string DataType
            { get { return fDataType; } }
        }

        /// <summary>
        /// Session lifecycle, advanced by Initialize and Terminate and returned to NotInitialized
        /// by ResetState.
        /// </summary>
        private enum SessionState
        {
            NotInitialized,
            Running,
            Terminated
        };

        /// <summary>
        /// Both marks an element content may read and write; the other two values each block one
        /// direction.
        /// </summary>
        private enum ReadStatus
        {
            ReadOnly,
            WriteOnly,
            Both
        }
    }
}
