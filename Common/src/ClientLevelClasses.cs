/*
 * Data and state types for the client: domains and their file caches, connected-client details,
 * the managed shares a client syncs, login responses, sharing companies and users. Most are plain
 * members serialized with Newtonsoft.Json. ManagedShare is also [Serializable] for binary
 * serialization, and its members marked both JsonIgnore and NonSerialized hold runtime-only state
 * that neither serializer writes. DomainFilecaches is the one type with behavior: reading
 * CurrentFilecache stamps LastUsedTick.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Common
{

    public class Domain
    {
        public string DomainId { get; set; }
        public string Url { get; set; }
        public string DomainName { get; set; } 
        public DomainDataSetup DataSetup { get; set; } 
        public string ResellerId { get; set; }
    }

    public class UserDomain
    {
        public Domain Domain;
        public string UserDomainToken;
    }

    public class DomainFilecaches
    {
        private string currentFilecache;

        /// <summary>
        /// Every read, including one made by a serializer, sets LastUsedTick to the current local
        /// DateTime ticks; writes do not.
        /// </summary>
        public string CurrentFilecache
        {
            get
            {
                LastUsedTick = DateTime.Now.Ticks;
                return currentFilecache;
            }
            set { currentFilecache = value;}
        }

        /// <summary>
        /// Json.NET does not use this private setter by default, so after JSON deserialization the
        /// value stays 0 until CurrentFilecache is read.
        /// </summary>
        public long LastUsedTick { get; private set; }

        public List<string> FilecacheList { get; set; }
    }

    /// <summary>
    /// Per-connection client record; DomainFilecaches holds one DomainFilecaches object per string
    /// key.
    /// </summary>
    public class ClientInfo
    {
        public string ClientName;
        public ClientType ClientType;
        public string ConnectionId;
        public string TransportMethod;
        public List<string> ShareList;
        public List<string> GroupList;
        public long RemainingSize;
        public Dictionary<string, DomainFilecaches> DomainFilecaches;
        public long ReservedSize;
        public long LargestSize;
        public string ConnectionUrl;
        public string UserId;
    }

    /// <summary>
    /// Both Json.NET and binary serialization handle this type. The two OptionalField members let
    /// binary streams that lack them deserialize without error, leaving false and
    /// DateTime.MinValue.
    /// </summary>
    [Serializable]
    public class ManagedShare
    {
        public AssociationType AssociationType;
        public SharingOrigin SharingOrigin;

        // The id of the share (internalid)
        public string ShareId;

        // The id of the folder containing this share (internalid)
        public string ParentShareId;

        // The name of the share
        public string ShareName;

        public ShareType ShareType;

        // The last journal tick applyed locally for this share
        public int LastApplyedJournalTick;

        // The following statuses are used to indicate the current status of the share
        public ManagedShareStatusCodes Status;

        public bool ShareChanged;

        public VirtualFile Fileshare;
        public string InternalName { get; set; }

        public List<LocalJournal> LocalClientJournals;

        public List<string> ConflictInternalId;

        /// <summary>
        /// Runtime-only: neither serializer writes it, so it is null after either kind of
        /// deserialization until other code fills it.
        /// </summary>
        [JsonIgnore]
        [NonSerialized]    
        public List<VirtualFile> DownloadList;

        public string TransmitId;
        public DateTime TransmitTimeout;
        public int TransmitCounter;

        /// <summary>
        /// Read-only mirror of AliasName, excluded from JSON so the alias is written only once.
        /// </summary>
        [JsonIgnore]
        public string AliasDisplay
        {
            get { return AliasName; }
        }
        public string AliasName;

        public ShareACL ShareAcl;
        public bool Online;

        /// <summary>
        /// Runtime-only index, skipped by both serializers and null after deserialization.
        /// </summary>
        [JsonIgnore]
        [NonSerialized]       
        public Dictionary<string, VirtualFile> VFileIdIndex;

        public string VirtualFileId { get; set; }

        /// <summary>
        /// Runtime-only reference, skipped by both serializers.
        /// </summary>
        [JsonIgnore]       
        [NonSerialized]       
        public object GatewayConnector;

        public string SharePath;

        /// <summary>
        /// Runtime-only queue, skipped by both serializers and null after deserialization.
        /// </summary>
        [JsonIgnore]
        [NonSerialized]
        public List<ClientJournalEvent> ClientJournalQueue;
        public long LastUpdate;
        public string GateWayUrl;

        /// <summary>
        /// Progress counters kept only in memory; both serializers skip them, so they come back as
        /// 0.
        /// </summary>
        [JsonIgnore]
        [NonSerialized]
        public long Downloadtotal;
         [JsonIgnore]
       [NonSerialized]
        public long Downloadsend;
        public string DomainId;


        public DateTime LastRecieve;
       public string CompanyName;
        public string CompanyId;

        /// <summary>
        /// if the client is "a chosen one" and have to refresh the file list for a migrating share
        /// </summary>
        [System.Runtime.Serialization.OptionalField]
        public bool DoFullCathUp;

        /// <summary>
        /// to make sure that each share do not spam restart warnings
        /// </summary>
        [System.Runtime.Serialization.OptionalField]
        public DateTime LastRestartMessage;

        /// <summary>
        /// Get-only and excluded from JSON, so Json.NET neither writes nor replaces the instance
        /// created by the initializer.
        /// </summary>
        [JsonIgnore]
        public object LocalClientJournalSync { get; } = new object();
    }

    public class Group
    {
        public string GroupId { get; set; }
        public string GroupName { get; set; }
        public string Owner { get; set; }
    }

    /// <summary>
    /// Login result. The wrapper below carries it as Data, with a Message beside it.
    /// </summary>
    public class ClientLoginResponce
    {
        public List<Group> Groups { get; set; }
        public User User;
        public List<SharingCompany> SharingCompanies { get; set; }
        public List<ManagedShare> ManagedShares;
        public string LoginToken;
        public string Cookie;
        public List<string> FilecacheUrls { get; set; }
    }

    public class WrappedClientLoginResponce
    {
        public ClientLoginResponce Data { get; set; }
        public string Message { get; set; }
    }

    public class SharingCompany
    {
        public string CompanyId { get; set; }
        public string CompanyName { get; set; }
        public CompanyDefault CompanyDefault { get; set; }
        public AssociationType AssociationType { get; set; }
        public bool StorageLimitReached { get; set; }
    }

    /// <summary>
    /// Password, Salt, Iterations and AdCode are JsonIgnore, so Json.NET neither writes nor reads
    /// them, and a User built from JSON has them null or 0.
    /// </summary>
    public class User
    {
        public string UserId { get; set; }
        public string Email { get; set; }
        public string AltEmail { get; set; }
        public string Alias { get; set; }

        [JsonIgnore]
        public string Password { get; set; }

        [JsonIgnore]
        public string Salt { get; set; }

        [JsonIgnore]
        public int Iterations { get; set; }

        public string Name { get; set; }
        public string ResellerId { get; set; }
        public UserStatus Status { get; set; }
        public long CreateTime { get; set; }
        public string CreatedBy { get; set; }
        public long UpdateTime { get; set; }
        public string UpdatedBy { get; set; }
        public long DeleteTime { get; set; }
        public string DeletedBy { get; set; }
        public long LastLoginTime { get; set; }
        public long LastCache { get; set; }
        public string ProfilePicture { get; set; }

        public bool AdUser { get; set; }

        [JsonIgnore]
        public string AdCode { get; set; }

        public string Company { get; set; }
        public string Title { get; set; }
        public string Telephone { get; set; }
        public string PrimaryCompanyId { get; set; }

        public int UserTick { get; set; }
        public long GlobalStamp { get; set; }
    }
}
