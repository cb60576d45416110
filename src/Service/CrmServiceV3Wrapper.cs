/*
 * Exposes a CRM web service through its v3 interfaces as a membership and role store, where
 * contacts act as users and dynamic marketing lists act as roles. Reads go through the GetContacts
 * and GetMarketingLists query helpers or through hand-built fetch XML, and the two Convert
 * overloads turn each result into a CRMUser or CRMRole. Writes (create, deactivate, update and
 * membership changes) send a request through CrmService and then adjust the caches shared with the
 * base type: UserCache, RoleCache, MembersCache (role name to pipe-joined user names),
 * MemberOfCache (user name to pipe-joined role names) and MetadataCache (attribute name to type
 * and picklist options). The contact attribute that serves as the user name is always
 * Settings.UniqueKeyProperty. Most failures are logged and turned into false, null, zero or empty
 * results rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;
using System.Configuration.Provider;
using Sitecore.Diagnostics;
using CRMSecurityProvider.Utils;
using CRMSecurityProvider.crm.metadataservice;
using CRMSecurityProvider.crm.webservice;
using CRMSecurityProvider.Configuration;

namespace CRMSecurityProvider.Service
{
  public class CrmServiceV3Wrapper : CrmServiceWrapperBase
  {
    #region Constructor
    /// <summary>
    /// Only hands the settings to the base type; no service proxy is stored here, because both
    /// proxies are looked up from Settings each time they are used.
    /// </summary>
    public CrmServiceV3Wrapper(ConfigurationSettings settings) : base(settings) { }
    #endregion

    #region Properties
    /// <summary>
    /// Calls GetActiveMetadata with the current Settings on every read and keeps nothing in this
    /// class; it is used only for contact attribute metadata in GetPropertyType and in the picklist
    /// branch of AddPropertyToCollection.
    /// </summary>
    protected IMetadataService CrmMetadataService
    {
      get
      {
        return global::CRMSecurityProvider.crm.webservice.CrmService.GetActiveMetadata(Settings);
      }
    }

    /// <summary>
    /// Calls GetActive with the current Settings on every read, so each request in this class goes
    /// to whatever instance that lookup returns at that moment; IsOnline treats a null result as
    /// offline.
    /// </summary>
    protected ICrmService CrmService
    {
      get
      {
        return global::CRMSecurityProvider.crm.webservice.CrmService.GetActive(Settings);
      }
    }
    #endregion

    #region CrmServiceWrapperBase Members

    /// <summary>
    /// The obsolete attribute is marked as an error, so a call made through this type does not
    /// compile; a call made through a base-type reference still compiles and reaches the throw
    /// below.
    /// </summary>
    [Obsolete("Creating isn't supported by the CRM service v3.", true)]
    public override bool CreateContactAttribute(string attributeName, SupportedTypes attributeType, bool throwIfExists)
    {
      throw new NotSupportedException("Creating the attributes isn't supported by the CRM service v3. Please use web service of v4.");
    }

    /// <summary>
    /// Creates a new CRM role - marketing list.
    /// </summary>
    /// <param name="roleName">The role name.</param>
    /// <returns></returns>
    public override bool CreateRole(string roleName)
    {
      Assert.ArgumentNotNullOrEmpty(roleName, "roleName");

      ConditionalLog.Info(String.Format("CreateRole({0}). Started.", roleName), this, TimerAction.Start, "createRole");

      // The marketing list is the role. Only its name and the two coded fields are set, and
      // membertype is the same value that GetMarketingLists filters on, so a list created here is
      // found by later role queries.
      list newMarketingList = new list();
      newMarketingList.listname = roleName;
      newMarketingList.membertype = new CrmNumber { Value = 2 }; //2 - dynamic
      newMarketingList.createdfromcode = new Picklist { Value = 2 }; //2 - contact
      bool result = false;
      Guid newRoleId;

      try
      {
        // Create returns the id of the new list, and that id is stored with the name in RoleCache.
        newRoleId = CrmService.Create(newMarketingList);
        ConditionalLog.Info(String.Format("CreateRole({0}). Role has been created in CRM.", roleName), this, TimerAction.Tick, "createRole");
        // The cache is filled only after Create succeeds. If Create throws, RoleCache is left
        // unchanged and the method returns false.
        RoleCache.Add(new CRMRole(roleName, newRoleId));
        result = true;
      }
      catch (Exception e)
      {
        ConditionalLog.Error(String.Format("Can't create role {0} in CRM.", roleName), e, this);
      }

      ConditionalLog.Info(String.Format("CreateRole({0}). Finished.", roleName), this, TimerAction.Stop, "createRole");

      return result;
    }

    /// <summary>
    /// Creates a new CRM user - contact.
    /// </summary>
    /// <param name="userName">Name of the user.</param>
    /// <param name="email">E-mail.</param>
    /// <param name="isApproved">If set to true, the user is approved.</param>
    /// <param name="providerUserKey">Membership's user key.</param>
    /// <returns></returns>
    public override CRMUser CreateUser(string userName, string email, bool isApproved, Guid providerUserKey)
    {
      Assert.ArgumentNotNullOrEmpty(userName, "userName");
      Assert.ArgumentNotNullOrEmpty(email, "email");

      ConditionalLog.Info(String.Format("CreateUser({0}, {1}, {2}, {3}). Started.", userName, email, isApproved, providerUserKey), this, TimerAction.Start, "createUser");

      List<Property> properties = new List<Property>();
      // How the user name is stored depends on the unique key attribute. Any attribute other than
      // fullname receives the whole name. For fullname, the name is split into firstname and
      // lastname, and fullname itself is never written.
      if (Settings.UniqueKeyProperty != "fullname")
      {
        properties.Add(new StringProperty { Name = Settings.UniqueKeyProperty, Value = userName });
      }
      else
      {
        // For "Ann Mary Lee" the words are Ann, Mary and Lee, which gives firstname Ann and
        // lastname "Mary Lee". Runs of spaces collapse because empty entries are dropped. A
        // one-word name produces no lastname.
        List<string> userNameWords = new List<string>(userName.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
        properties.Add(new StringProperty { Name = "firstname", Value = userNameWords[0] });
        if (userNameWords.Count > 1)
        {
          properties.Add(new StringProperty { Name = "lastname", Value = string.Join(" ", userNameWords.GetRange(1, userNameWords.Count - 1).ToArray()) });
        }
      }
      // When the unique key is emailaddress1, the user name already occupies that attribute, so
      // the separate email value is not written.
      if (email != null && Settings.UniqueKeyProperty != "emailaddress1")
      {
        properties.Add(new StringProperty { Name = "emailaddress1", Value = email });
      }
      // A non-empty membership key is sent as contactid. With Guid.Empty no id is sent, and the id
      // returned by Create is used instead.
      if (providerUserKey != Guid.Empty)
      {
        properties.Add(new KeyProperty { Name = "contactid", Value = new Key { Value = providerUserKey } });
      }

      DynamicEntity newContact = new DynamicEntity { Name = EntityName.contact.ToString(), Properties = properties.ToArray() };
      CRMUser result = null;

      try
      {
        // providerUserKey is overwritten with the id returned by Create. The CRMUser and the final
        // log line carry that id, not the one passed in.
        providerUserKey = CrmService.Create(newContact);
        ConditionalLog.Info(String.Format("CreateUser({0}, {1}, {2}, {3}). User has been created in CRM.", userName, email, isApproved, providerUserKey), this, TimerAction.Tick, "createUser");
        // The cached user gets the name as given, the new id, the email, an empty comment and
        // DateTime.Now, with fixed values in the remaining slots. isApproved only appears in the
        // log. If creation fails the method returns null and nothing is cached.
        result = new CRMUser(userName, providerUserKey, email, null, String.Empty, true, false, DateTime.Now, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue);
        UserCache.Add(result);
      }
      catch (Exception e)
      {
        ConditionalLog.Error(String.Format("Can't create user {0} in CRM.", userName), e, this);
      }

      ConditionalLog.Info(String.Format("CreateUser({0}, {1}, {2}, {3}). Finished.", userName, email, isApproved, providerUserKey), this, TimerAction.Stop, "createUser");

      return result;
    }

    /// <summary>
    /// Deactivates the role.
    /// </summary>
    /// <param name="roleName">Name of the role.</param>
    /// <returns></returns>
    public override bool DeactivateRole(string roleName)
    {
      Assert.ArgumentNotNull(roleName, "roleName");

      ConditionalLog.Info(String.Format("DeactivateRole({0}). Started.", roleName), this, TimerAction.Start, "deactivateRoleByName");

      bool result = false;

      // When GetRole finds no role, no request is sent and the method returns false.
      CRMRole role = GetRole(roleName);
      if (role != null)
      {
        SetStateListRequest request = new SetStateListRequest();
        request.EntityId = role.ID;
        request.ListState = ListState.Inactive;
        request.ListStatus = -1;

        try
        {
          CrmService.Execute(request);
          ConditionalLog.Info(String.Format("DeactivateRole({0}). Role has been deactivated in CRM.", roleName), this, TimerAction.Tick, "deactivateRoleByName");
          // MemberOfCache is cleared entirely because any user's cached role list may name this
          // role. The role's own member list and role entry can be removed by key.
          MemberOfCache.Clear();
          MembersCache.Remove(roleName);
          RoleCache.Remove(roleName);
          result = true;
        }
        catch (Exception e)
        {
          ConditionalLog.Error(String.Format("Can't deactivate role {0} in CRM.", roleName), e, this);
        }
      }

      ConditionalLog.Info(String.Format("DeactivateRole({0}). Finished.", roleName), this, TimerAction.Stop, "deactivateRoleByName");

      return result;
    }

    /// <summary>
    /// Deactivates the user.
    /// </summary>
    /// <param name="userName">Name of the user.</param>
    /// <returns></returns>
    public override bool DeactivateUser(string userName)
    {
      Assert.ArgumentNotNull(userName, "userName");

      ConditionalLog.Info(String.Format("DeactivateUser({0}). Started.", userName), this, TimerAction.Start, "deactivateUserByName");

      bool result = false;

      // When GetUser finds no user, nothing is sent and the method returns false.
      CRMUser user = GetUser(userName);
      if (user != null)
      {
        SetStateContactRequest request = new SetStateContactRequest();
        request.EntityId = user.ID;
        request.ContactState = ContactState.Inactive;
        request.ContactStatus = 2;
        
        try
        {
          CrmService.Execute(request);
          ConditionalLog.Info(String.Format("DeactivateUser({0}). User has been deactivated in CRM.", userName), this, TimerAction.Tick, "deactivateUserByName");
          // MembersCache is cleared entirely because the user may appear in any role's cached
          // member list. The user's own role list and user entry are removed by key.
          MembersCache.Clear();
          MemberOfCache.Remove(userName);
          UserCache.Remove(userName);
          result = true;
        }
        catch (Exception e)
        {
          ConditionalLog.Error(String.Format("Can't deactivate user {0} in CRM.", userName), e, this);
        }
      }

      ConditionalLog.Info(String.Format("DeactivateUser({0}). Finished.", userName), this, TimerAction.Stop, "deactivateUserByName");

      return result;
    }
    #region Data

    /// <summary>
    /// Finds the CRM users by the e-mail address.
    /// </summary>
    /// <param name="userEmailToMatch">The user's e-mail to find.</param>
    /// <param name="pageIndex">Index of the page.</param>
    /// <param name="pageSize">Size of the page.</param>
    /// <returns></returns>
    protected override IEnumerable<CRMUser> FindUsersInCrmByEmail(string userEmailToMatch, int pageIndex, int pageSize)
    {
      PagingInfo pagingInfo = new PagingInfo();
      pagingInfo.Count = pageSize;
      // The caller's page index is zero-based and PagingInfo.PageNumber is one-based. For example,
      // pageIndex 0 with pageSize 20 requests page 1, which holds records 1 to 20.
      pagingInfo.PageNumber = pageIndex + 1;

      // The match value goes unchanged into a Like condition, so any wildcard characters must
      // already be present in userEmailToMatch.
      IEnumerable<DynamicEntity> contacts = GetContacts(pagingInfo, "emailaddress1", ConditionOperator.Like, userEmailToMatch);

      // The query has already run inside GetContacts. Convert runs for each contact only when the
      // caller enumerates the result, and each enumeration builds new CRMUser objects.
      return contacts.Select(Convert);
    }

    /// <summary>
    /// Finds the CRM users in by the username.
    /// </summary>
    /// <param name="userNameToMatch">The username to find.</param>
    /// <param name="pageIndex">Index of the page.</param>
    /// <param name="pageSize">Size of the page.</param>
    /// <returns></returns>
    protected override IEnumerable<CRMUser> FindUsersInCrmByName(string userNameToMatch, int pageIndex, int pageSize)
    {
      PagingInfo pagingInfo = new PagingInfo();
      pagingInfo.Count = pageSize;
      pagingInfo.PageNumber = pageIndex + 1;

      // Matches against the configured unique key attribute, which is the same attribute Convert
      // reads back as the user name.
      IEnumerable<DynamicEntity> contacts = GetContacts(pagingInfo, Settings.UniqueKeyProperty, ConditionOperator.Like, userNameToMatch);

      return contacts.Select(Convert);
    }

    /// <summary>
    /// Gets the all roles from the CRM.
    /// </summary>
    /// <returns></returns>
    protected override IEnumerable<CRMRole> GetAllRolesFromCrm()
    {
      // GetMarketingLists always adds its own statecode Active condition, so this returns every
      // active dynamic marketing list, unpaged.
      IEnumerable<list> marketingLists = GetMarketingLists("statecode", ConditionOperator.Equal, "Active");

      return marketingLists.Select(Convert);
    }

    /// <summary>
    /// Gets the all users from the CRM.
    /// </summary>
    /// <param name="pageIndex">Index of the page.</param>
    /// <param name="pageSize">Size of the page.</param>
    /// <returns></returns>
    protected override IEnumerable<CRMUser> GetAllUsersFromCrm(int pageIndex, int pageSize)
    {
      PagingInfo pagingInfo = new PagingInfo();
      pagingInfo.Count = pageSize;
      pagingInfo.PageNumber = pageIndex + 1;

      // GetContacts also adds statecode Active itself, so this returns one page of all active
      // contacts that have a non-empty unique key.
      IEnumerable<DynamicEntity> contacts = GetContacts(pagingInfo, "statecode", ConditionOperator.Equal, "Active");

      return contacts.Select(Convert);
    }

    /// <summary>
    /// Gets the role from the CRM.
    /// </summary>
    /// <param name="roleName">Name of the role.</param>
    /// <returns></returns>
    protected override CRMRole GetRoleFromCrm(string roleName)
    {
      IEnumerable<list> marketingLists = GetMarketingLists("listname", ConditionOperator.Equal, roleName);

      // If several lists share the name, the first one returned wins. If none match,
      // FirstOrDefault gives null.
      return marketingLists.Select(Convert).FirstOrDefault();
    }

    /// <summary>
    /// Gets roles from the CRM.
    /// </summary>
    /// <param name="roleNames">The role names.</param>
    /// <returns></returns>
    protected override IEnumerable<CRMRole> GetRolesFromCrm(IEnumerable<string> roleNames)
    {
      // ToArray matters here. A string array is passed straight to the params object[] parameter,
      // so each name becomes its own value of the In condition; for example, names a and b become
      // In (a, b).
      IEnumerable<list> marketingLists = GetMarketingLists("listname", ConditionOperator.In, roleNames.ToArray());

      return marketingLists.Select(Convert);
    }

    /// <summary>
    /// Gets the roles for the user.
    /// </summary>
    /// <param name="userName">Name of the user.</param>
    /// <returns></returns>
    public override IEnumerable<string> GetRolesForUser(string userName)
    {
      string actionName = "getRolesForUser";
      ConditionalLog.Info(String.Format("GetRolesForUser({0}) started.", userName), this, TimerAction.Start, actionName);

      // The cache holds role names joined with '|'. A cached empty string means the user has no
      // roles and returns an empty array without a query; only null counts as a miss.
      string cachedUserMembershipsList = MemberOfCache.Get(userName);
      if (cachedUserMembershipsList != null)
      {
        ConditionalLog.Info(String.Format("GetRolesForUser({0}). Retrieved from cache.", userName), this, TimerAction.Stop, actionName);

        return cachedUserMembershipsList.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
      }

      List<string> userRoles = new List<string>();
      // If no user matches, no fetch is sent, nothing is cached and an empty array is returned.
      CRMUser user = GetUser(userName);
      if (user != null)
      {
        // Build XML like this
        // <fetch mapping='logical'>
        //   <entity name="list">
        //     <attribute name="listid" />
        //     <attribute name="listname" />
        //     <link-entity name="listmember" to="listid" from="listid">
        //       <attribute name="listmemberid" />
        //       <attribute name="entityid" />
        //       <filter>
        //         <condition attribute="entityid" operator="eq" value="88D58EFE-2B2E-DF11-B396-00155DBA0402"/>
        //       </filter>
        //     </link-entity>
        //     <filter>
        //       <condition attribute="statecode" operator="eq" value="Active" />
        //     </filter>
        //   </entity>
        // </fetch>

        StringBuilder xmlBuilder = new StringBuilder("<fetch mapping='logical'>");
        // Selects active lists joined to their listmember rows whose entityid is this contact's
        // id, so each result row is one list that the contact belongs to. The id is a Guid, so its
        // text needs no escaping inside the attribute value.
        xmlBuilder.Append("<entity name='list'>");
        xmlBuilder.Append("<attribute name='listid'/>");
        xmlBuilder.Append("<attribute name='listname'/>");
        xmlBuilder.Append("<link-entity name='listmember' to='listid' from='listid'>");
        xmlBuilder.Append("<attribute name='listmemberid'/>");
        xmlBuilder.Append("<attribute name='entityid'/>");
        xmlBuilder.Append("<attribute name='listid'/>");
        xmlBuilder.Append("<filter>");
        xmlBuilder.Append(String.Format("<condition attribute='entityid' operator='eq' value='{0}'/>", user.ID));
        xmlBuilder.Append("</filter>");
        xmlBuilder.Append("</link-entity>");
        xmlBuilder.Append("<filter>");
        xmlBuilder.Append("<condition attribute='statecode' operator='eq' value='Active'/>");
        xmlBuilder.Append("</filter>");
        xmlBuilder.Append("</entity>");
        xmlBuilder.Append("</fetch>");

        try
        {
          string fetchResult = CrmService.Fetch(xmlBuilder.ToString());
          ConditionalLog.Info(String.Format("GetRolesForUser({0}). Retrieved from CRM.", userName), this, TimerAction.Tick, actionName);

          XmlDocument xmlFetchResult = new XmlDocument();
          xmlFetchResult.LoadXml(fetchResult);
          // Each result element is read for a listname child, and rows without one are skipped.
          foreach (XmlNode marketingListNode in xmlFetchResult.SelectNodes("resultset/result"))
          {
            XmlNode listNameNode = marketingListNode.SelectSingleNode("listname");
            if (listNameNode != null)
            {
              userRoles.Add(listNameNode.InnerText);
            }
          }
          // The cache is filled only after a successful fetch. For roles A and B the stored string
          // is "A|B", which the cache branch above splits back into two names.
          MemberOfCache.Add(userName, String.Join("|", userRoles.ToArray()));
        }
        catch(Exception e)
        {
          ConditionalLog.Error(e.Message, this);

          // On any failure the roles collected so far are discarded, so a parse error partway
          // through does not return part of the list. Nothing is cached, so the next call queries
          // again.
          userRoles = new List<string>();
        }
        finally
        {
          ConditionalLog.Info(String.Format("GetRolesForUser({0}). Finished.", userName), this, TimerAction.Stop, actionName);
        }
      }
      return userRoles.ToArray();
    }

    /// <summary>
    /// Gets the user from the CRM.
    /// </summary>
    /// <param name="userName">Name of the user.</param>
    /// <returns></returns>
    protected override CRMUser GetUserFromCrm(string userName)
    {
      // Null paging is passed to GetContacts. The lookup is an exact Equal match on the unique
      // key, and FirstOrDefault returns null when no active contact matches.
      IEnumerable<DynamicEntity> contacts = GetContacts(null, Settings.UniqueKeyProperty, ConditionOperator.Equal, userName);

      return contacts.Select(Convert).FirstOrDefault();
    }

    /// <summary>
    /// Gets the user from the CRM.
    /// </summary>
    /// <param name="userId">The CRM user's key.</param>
    /// <returns></returns>
    protected override CRMUser GetUserFromCrm(Guid userId)
    {
      // The id is compared as text on contactid. GetContacts still adds its unique-key conditions,
      // so a contact whose user name is empty is not found by id either.
      IEnumerable<DynamicEntity> contacts = GetContacts(null, "contactid", ConditionOperator.Equal, userId.ToString());

      return contacts.Select(Convert).FirstOrDefault();
    }

    /// <summary>
    /// Gets the users from the CRM.
    /// </summary>
    /// <param name="userNames">The user names.</param>
    /// <returns></returns>
    protected override IEnumerable<CRMUser> GetUsersFromCrm(IEnumerable<string> userNames)
    {
      // As in GetRolesFromCrm, the array becomes the value list of the In condition, and no paging
      // is applied.
      IEnumerable<DynamicEntity> contacts = GetContacts(null, Settings.UniqueKeyProperty, ConditionOperator.In, userNames.ToArray());

      return contacts.Select(Convert);
    }

    /// <summary>
    /// Gets the users in role.
    /// </summary>
    /// <param name="roleName">Name of the role.</param>
    /// <returns></returns>
    public override IEnumerable<string> GetUsersInRole(string roleName)
    {
      Assert.ArgumentNotNull(roleName, "roleName");

      ConditionalLog.Info(String.Format("GetUsersInRole({0}). Started.", roleName), this, TimerAction.Start, "getUsersInRole");

      // The cache uses the same format as MemberOfCache: user names joined with '|'. An empty
      // string is a hit that yields no users, and only null triggers a query.
      string userList = MembersCache.Get(roleName);
      if (userList != null)
      {
        ConditionalLog.Info(String.Format("GetUsersInRole({0}). Finished (users have been retrieved from cache).", roleName), this, TimerAction.Stop, "getUsersInRole");

        return userList.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
      }

      //build request
      ColumnSet columns = new ColumnSet();
      // Only the unique key column is requested, because the result is just the set of user names.
      columns.Attributes = new string[] { Settings.UniqueKeyProperty };

      ConditionExpression conditionState = new ConditionExpression();
      conditionState.AttributeName = "statecode";
      conditionState.Operator = ConditionOperator.Equal;
      conditionState.Values = new object[] { "Active" };

      ConditionExpression conditionNull = new ConditionExpression();
      conditionNull.AttributeName = Settings.UniqueKeyProperty;
      conditionNull.Operator = ConditionOperator.NotNull;

      ConditionExpression conditionEmpty = new ConditionExpression();
      conditionEmpty.AttributeName = Settings.UniqueKeyProperty;
      conditionEmpty.Operator = ConditionOperator.NotEqual;
      conditionEmpty.Values = new object[] { String.Empty };

      FilterExpression contactFilter = new FilterExpression();
      // Applies the same active-state and non-empty user-name rules as GetContacts, so contacts
      // without a usable name never appear among the members.
      contactFilter.Conditions = new[] { conditionState, conditionNull, conditionEmpty };
      contactFilter.FilterOperator = LogicalOperator.And;

      ConditionExpression conditionListName = new ConditionExpression();
      conditionListName.AttributeName = "listname";
      conditionListName.Operator = ConditionOperator.Equal;
      conditionListName.Values = new object[] { roleName };

      FilterExpression listFilter = new FilterExpression();
      listFilter.Conditions = new[] { conditionListName };
      listFilter.FilterOperator = LogicalOperator.And;

      LinkEntity listLink = new LinkEntity();
      listLink.JoinOperator = JoinOperator.Inner;
      listLink.LinkCriteria = listFilter;
      listLink.LinkFromAttributeName = "listid";
      listLink.LinkFromEntityName = EntityName.listmember.ToString();
      listLink.LinkToAttributeName = "listid";
      listLink.LinkToEntityName = EntityName.list.ToString();

      // The joins run from contact to listmember (contactid to entityid) and from listmember to
      // list (listid to listid). The list is matched by name only. Both joins are inner, so
      // contacts outside that list drop out.
      LinkEntity listMemberLink = new LinkEntity();
      listMemberLink.JoinOperator = JoinOperator.Inner;
      listMemberLink.LinkEntities = new[] { listLink };
      listMemberLink.LinkFromAttributeName = "contactid";
      listMemberLink.LinkFromEntityName = EntityName.contact.ToString();
      listMemberLink.LinkToAttributeName = "entityid";
      listMemberLink.LinkToEntityName = EntityName.listmember.ToString();

      PagingInfo pagingInfo = new PagingInfo();
      // Pages are sized by FetchThrottlingPageSize and start at 1. The query holds this same
      // PagingInfo object, so the page number and cookie set inside the loop change the next
      // request.
      pagingInfo.Count = Settings.FetchThrottlingPageSize;
      pagingInfo.PageNumber = 1;

      QueryExpression query = new QueryExpression();
      query.ColumnSet = columns;
      query.Criteria = contactFilter;
      query.EntityName = EntityName.contact.ToString();
      query.LinkEntities = new[] { listMemberLink };
      query.PageInfo = pagingInfo;

      RetrieveMultipleRequest request = new RetrieveMultipleRequest();
      request.Query = query;
      request.ReturnDynamicEntities = true;

      // A HashSet keeps each name once, even if a contact is reached through more than one
      // listmember row.
      HashSet<string> userNames = new HashSet<string>();

      try
      {
        // Requests pages until a response reports no more records. After each page the page number
        // is incremented and the paging cookie from that response is passed on.
        while (true)
        {
          RetrieveMultipleResponse contactsResponse = (RetrieveMultipleResponse)CrmService.Execute(request);
          if (contactsResponse != null)
          {
            if (contactsResponse.BusinessEntityCollection != null)
            {
              ConditionalLog.Info(String.Format("GetUsersInRole({0}). Retrieved {1} users from CRM.", roleName, contactsResponse.BusinessEntityCollection.BusinessEntities.Count()), this, TimerAction.Tick, "getUsersInRole");

              foreach (DynamicEntity entity in contactsResponse.BusinessEntityCollection.BusinessEntities)
              {
                // The unique key value is cast to StringProperty, the same way Convert reads the
                // user name.
                StringProperty userNameProperty = (StringProperty)entity.Properties.ByName(Settings.UniqueKeyProperty);
                userNames.Add(userNameProperty.Value);
              }
              if (!contactsResponse.BusinessEntityCollection.MoreRecords)
              {
                break;
              }
              pagingInfo.PageNumber++;
              pagingInfo.PagingCookie = contactsResponse.BusinessEntityCollection.PagingCookie;
            }
          }
        }
        // The cache is filled only after every page has been read. If a page fails, the exception
        // skips this line, and the names gathered so far are still returned, uncached.
        MembersCache.Add(roleName, String.Join("|", userNames.ToArray()));
      }
      catch (Exception e)
      {
        ConditionalLog.Error(String.Format("Couldn't get contacts of {0} marketing list from CRM.", roleName), e, this);
      }
      finally
      {
        ConditionalLog.Info(String.Format("GetUsersInRole({0}). Finished.", roleName), this, TimerAction.Stop, "getUsersInRole");
      }

      // Returns the HashSet itself, typed as IEnumerable<string>.
      return userNames;
    }

    /// <summary>
    /// Counts active contacts that have a non-null, non-empty unique key, using an aggregate fetch.
    /// The count can be narrowed by a Like match of userNameToMatch on the attribute named by
    /// keyToCheck.
    /// </summary>
    protected override int GetUsersNumber(string userNameToMatch, string keyToCheck)
    {
      StringBuilder xmlBuilder = new StringBuilder("<fetch mapping='logical' aggregate='true'>");
      xmlBuilder.Append("<entity name='contact'>");
      xmlBuilder.Append("<attribute name='contactid' aggregate='count' alias='count' />");
      xmlBuilder.Append("<filter type='and'>");
      xmlBuilder.Append("<condition attribute='statecode' operator='eq' value='Active'/>");
      xmlBuilder.Append(String.Format("<condition attribute='{0}' operator='not-null'/>", Settings.UniqueKeyProperty));
      xmlBuilder.Append(String.Format("<condition attribute='{0}' operator='ne' value=''/>", Settings.UniqueKeyProperty));
      // The Like condition is added only when both arguments are non-empty; otherwise every active
      // contact with a user name is counted. Both values are XML-escaped because they sit inside
      // quoted attribute values.
      if (!String.IsNullOrEmpty(userNameToMatch) && !String.IsNullOrEmpty(keyToCheck))
        xmlBuilder.Append(String.Format("<condition attribute='{0}' operator='like' value='{1}'/>", SecurityElement.Escape(keyToCheck), SecurityElement.Escape(userNameToMatch)));
      xmlBuilder.Append("</filter>");
      xmlBuilder.Append("</entity>");
      xmlBuilder.Append("</fetch>");

      try
      {
        string fetchResult = CrmService.Fetch(xmlBuilder.ToString());
        XmlDocument xmlFetchResult = new XmlDocument();
        xmlFetchResult.LoadXml(fetchResult);
        // The aggregate returns one result element whose child is named by the alias 'count'. A
        // missing node or non-numeric text falls through to 0.
        XmlNode totalContactsNode = xmlFetchResult.SelectSingleNode("resultset/result");
        if (totalContactsNode != null)
        {
          XmlNode userCount = totalContactsNode.SelectSingleNode("count");
          if (userCount != null)
          {
            int totalRecords;
            if (!String.IsNullOrEmpty(userCount.InnerText) && int.TryParse(userCount.InnerText, out totalRecords))
            {
              return totalRecords;
            }
          }
        }
      }
      catch (Exception e)
      {
        ConditionalLog.Error("Couldn't get contacts number.", e.Message);
      }

      // Zero is returned both for a real count of zero and for any failure, so callers cannot tell
      // the two apart.
      return 0;
    }
    #endregion Data

		/// <summary>
		/// Determines whether the web service is available.
		/// </summary>
		/// <returns>
		///   <c>true</c> if the web service is available; otherwise, <c>false</c>.
		/// </returns>
		public override bool IsOnline()
		{
      // Online only means that the service lookup returned an object; no request is sent to check
      // the service.
      return CrmService != null;
		}

    /// <summary>
    /// Determines whether a user has to be in role.
    /// </summary>
    /// <param name="userName">Name of the user.</param>
    /// <param name="roleName">Name of the role.</param>
    /// <returns>
    ///   <c>true</c> if a user has the role; otherwise, <c>false</c>.
    /// </returns>
    public override bool IsUserInRole(string userName, string roleName)
    {
      string actionName = "isUserInRole";
      ConditionalLog.Info(String.Format("IsUserInRole({0},{1}) started.", userName, roleName), this, TimerAction.Start, actionName);

      // An unknown user is reported as not in the role, and no fetch is sent.
      CRMUser user = GetUser(userName);

      if (user == null)
      {
        return false;
      }

      // Build XML like this
      // <fetch mapping='logical'>
      //   <entity name="list">
      //     <attribute name="listid" />
      //     <attribute name="listname" />
      //     <link-entity name="listmember" to="listid" from="listid">
      //       <attribute name="listmemberid" />
      //       <attribute name="entityid" />
      //       <filter>
      //         <condition attribute="entityid" operator="eq" value="88D58EFE-2B2E-DF11-B396-00155DBA0402"/>
      //       </filter>
      //     </link-entity>
      //     <filter>
      //       <condition attribute="listname" operator="eq" value="Test List 4.3" />
      //       <condition attribute="statecode" operator="eq" value="Active" />
      //     </filter>
      //   </entity>
      // </fetch>
      StringBuilder xmlBuilder = new StringBuilder("<fetch mapping='logical'>");
      // Uses the same membership fetch as GetRolesForUser, plus a filter on list name, so any
      // result row means the contact belongs to that active list. MemberOfCache is neither read
      // nor filled on this path.
      xmlBuilder.Append("<entity name='list'>");
      xmlBuilder.Append("<attribute name='listid'/>");
      xmlBuilder.Append("<attribute name='listname'/>");
      xmlBuilder.Append("<link-entity name='listmember' to='listid' from='listid'>");
      xmlBuilder.Append("<attribute name='listmemberid'/>");
      xmlBuilder.Append("<attribute name='entityid'/>");
      xmlBuilder.Append("<filter>");
      xmlBuilder.Append(String.Format("<condition attribute='entityid' operator='eq' value='{0}'/>", user.ID));
      xmlBuilder.Append("</filter>");
      xmlBuilder.Append("</link-entity>");
      xmlBuilder.Append("<filter>");
      // The role name is XML-escaped because it comes from the caller and sits inside a quoted
      // attribute value.
      xmlBuilder.Append(String.Format("<condition attribute='listname' operator='eq' value='{0}'/>", SecurityElement.Escape(roleName)));
      xmlBuilder.Append("<condition attribute='statecode' operator='eq' value='Active'/>");
      xmlBuilder.Append("</filter>");
      xmlBuilder.Append("</entity>");
      xmlBuilder.Append("</fetch>");

      try
      {
        string fetchResult = CrmService.Fetch(xmlBuilder.ToString());
        ConditionalLog.Info(String.Format("IsUserInRole({0},{1}). Retrieved from CRM.", userName, roleName), this, TimerAction.Tick, actionName);

        XmlDocument xmlFetchResult = new XmlDocument();
        xmlFetchResult.LoadXml(fetchResult);
        return xmlFetchResult.SelectNodes("resultset/result").Count > 0;
      }
      catch
      {
        // Any failure, whether from the service or from parsing, is reported as not in the role,
        // and no error is logged.
        return false;
      }
      finally
      {
        ConditionalLog.Info(String.Format("IsUserInRole({0},{1}). Finished.", userName, roleName), this, TimerAction.Stop, actionName);
      }
    }

    /// <summary>
    /// Updates the user properties.
    /// </summary>
    /// <param name="userName">Name of the user.</param>
    /// <param name="properties">A collection of properties (name and value) to update.</param>
    /// <returns></returns>
    public override bool UpdateUserProperties(string userName, IDictionary<string, object> properties)
    {
      Assert.ArgumentNotNull(userName, "userName");
      Assert.ArgumentNotNull(properties, "properties");

      ConditionalLog.Info(String.Format("UpdateUserProperties({0}). Started.", userName), this, TimerAction.Start, "updateUserProperties");

      bool result = false;

      CRMUser user = GetUser(userName);
      if (user != null)
      {
        // parse FullName and store it individually
        if (properties.ContainsKey("fullname"))
        {
          // ProcessFullNameProperty receives the dictionary itself, so any entries it changes are
          // part of the update loop below.
          ProcessFullNameProperty((string)properties["fullname"], properties);
        }

        // get list of CRM properties
        var contactProperties = new List<Property>();

        // add a key
        var contactKeyProperty = new KeyProperty { Name = "contactid", Value = new Key() };
        // The contactid key tells the update which record to change. Because the key is also in
        // contactProperties, the cache refresh below sets a contactid property on the user object.
        contactKeyProperty.Value.Value = user.ID;
        contactProperties.Add(contactKeyProperty);

        // add a list of properties to update
        foreach (var property in properties)
        {
          // GetPropertyType runs for every key and may throw ProviderException for an unknown or
          // unsupported attribute, outside the try, before anything is sent. Values that
          // AddPropertyToCollection cannot convert are left out of the request.
          AddPropertyToCollection(property.Key, property.Value, GetPropertyType(property.Key), contactProperties);
        }

        // create a revised user object
        var updateUserRequest = new UpdateRequest { Target = new TargetUpdateDynamic { Entity = new DynamicEntity { Name = EntityName.contact.ToString(), Properties = contactProperties.ToArray() } } };

        try
        {
          CrmService.Execute(updateUserRequest);
          ConditionalLog.Info(String.Format("UpdateUserProperties({0}). Updated in CRM.", userName), this, TimerAction.Tick, "updateUserProperties");

          // Update SC cached user profile
          foreach (var p in contactProperties)
          {
            // Runs only after Execute succeeds, so the user object reflects what was sent.
            // GetPropertyValue turns each CRM property back into a plain value.
            user.SetPropertyValue(p.Name, GetPropertyValue(p));
          }

          result = true;
        }
        catch (Exception e)
        {
          ConditionalLog.Error(String.Format("Can't save profile changes for the contact {0} in CRM.", userName), e, this);
        }
      }

      ConditionalLog.Info(String.Format("UpdateUserProperties({0}). Finished.", userName), this, TimerAction.Stop, "updateUserProperties");

      return result;
    }

    /// <summary>
    /// Adds the property to collection.
    /// </summary>
    /// <param name="propertyName">Name of the property.</param>
    /// <param name="propertyValue">The property value.</param>
    /// <param name="propertyType">Type of the property.</param>
    /// <param name="properties">The properties.</param>
    protected void AddPropertyToCollection(string propertyName, object propertyValue, SupportedTypes propertyType, ICollection<Property> properties)
    {
      // strValue is null unless the value is a string. Each typed branch below accepts either its
      // own CLR type or a string to parse. When neither applies, or parsing fails, the branch adds
      // nothing, so unusable input is dropped rather than sent.
      string strValue = propertyValue as string;
      switch (propertyType)
      {
        case SupportedTypes.String:
          {
            // Added even when the value is not a string, in which case Value is null.
            var stringProperty = new StringProperty { Name = propertyName, Value = propertyValue as string };
            properties.Add(stringProperty);
            break;
          }
        case SupportedTypes.CrmBoolean:
          {
            // A bool is used directly. Any string goes through MainUtil.GetBool with false as the
            // fallback. Both paths clear IsNull, so once this block is entered the property is
            // always added.
            if (strValue != null || propertyValue is bool) // true / false / null
            {
              var crmBooleanProperty = new CrmBooleanProperty { Name = propertyName, Value = new CrmBoolean { IsNull = true } };
              if (propertyValue is bool)
              {
                crmBooleanProperty.Value.Value = (bool)propertyValue;
                crmBooleanProperty.Value.IsNull = false;
              }
              else
              {
                crmBooleanProperty.Value.Value = MainUtil.GetBool(strValue, false);
                crmBooleanProperty.Value.IsNull = false;
              }
              if (!crmBooleanProperty.Value.IsNull)
              {
                properties.Add(crmBooleanProperty);
              }
            }
            break;
          }
        case SupportedTypes.CrmDateTime:
          {
            if (!String.IsNullOrEmpty(strValue) || propertyValue is DateTime)
            {
              bool parsed = false;
              var crmDateTimeProperty = new CrmDateTimeProperty { Name = propertyName, Value = new CrmDateTime() };
              if (propertyValue is DateTime)
              {
                var dateTimeValue = (DateTime)propertyValue;
                // The date is sent as text made of year-month-day, a literal T, the 24-hour time
                // and the local UTC offset, such as +02:00.
                crmDateTimeProperty.Value.Value = dateTimeValue.ToString("yyyy-MM-ddTHH:mm:sszzzz");
                parsed = true;
              }
              else
              {
                DateTime dateTimeValue;
                // DateTime.TryParse uses the current culture, so how day and month are ordered in
                // strValue depends on the server's settings.
                if (DateTime.TryParse(strValue, out dateTimeValue))
                {
                  crmDateTimeProperty.Value.Value = dateTimeValue.ToString("yyyy-MM-ddTHH:mm:sszzzz");
                  parsed = true;
                }
              }
              if (parsed)
              {
                properties.Add(crmDateTimeProperty);
              }
            }
            break;
          }
        case SupportedTypes.CrmFloat:
          {
            // Only a boxed float or a string is accepted, so a double or int value adds nothing.
            // float.TryParse uses the current culture, so the decimal separator depends on the
            // server.
            if (!String.IsNullOrEmpty(strValue) || propertyValue is float)
            {
              var crmFloatProperty = new CrmFloatProperty { Name = propertyName, Value = new CrmFloat { IsNull = true } };
              if (propertyValue is float)
              {
                crmFloatProperty.Value.Value = (float)propertyValue;
                crmFloatProperty.Value.IsNull = false;
              }
              else
              {
                float floatValue;
                if (float.TryParse(strValue, out floatValue))
                {
                  crmFloatProperty.Value.Value = floatValue;
                  crmFloatProperty.Value.IsNull = false;
                }
              }
              if (!crmFloatProperty.Value.IsNull)
              {
                properties.Add(crmFloatProperty);
              }
            }
            break;
          }
        case SupportedTypes.CrmMoney:
          {
            // Accepts a boxed decimal or a string parsed with the current culture. Any other
            // numeric type adds nothing.
            if (!String.IsNullOrEmpty(strValue) || propertyValue is decimal)
            {
              var crmMoneyProperty = new CrmMoneyProperty { Name = propertyName, Value = new CrmMoney { IsNull = true } };
              if (propertyValue is decimal)
              {
                crmMoneyProperty.Value.Value = (decimal)propertyValue;
                crmMoneyProperty.Value.IsNull = false;
              }
              else
              {
                decimal decimalValue;
                if (decimal.TryParse(strValue, out decimalValue))
                {
                  crmMoneyProperty.Value.Value = decimalValue;
                  crmMoneyProperty.Value.IsNull = false;
                }
              }
              if (!crmMoneyProperty.Value.IsNull)
              {
                properties.Add(crmMoneyProperty);
              }
            }
            break;
          }
        case SupportedTypes.CrmNumber:
          {
            // Accepts a boxed int or a string. A numeric string outside the int range fails
            // TryParse and is dropped.
            if (!String.IsNullOrEmpty(strValue) || propertyValue is int)
            {
              var crmNumberProperty = new CrmNumberProperty { Name = propertyName, Value = new CrmNumber { IsNull = true } };
              if (propertyValue is int)
              {
                crmNumberProperty.Value.Value = (int)propertyValue;
                crmNumberProperty.Value.IsNull = false;
              }
              else
              {
                int intValue;
                if (int.TryParse(strValue, out intValue))
                {
                  crmNumberProperty.Value.Value = intValue;
                  crmNumberProperty.Value.IsNull = false;
                }
              }
              if (!crmNumberProperty.Value.IsNull)
              {
                properties.Add(crmNumberProperty);
              }
            }
            break;
          }
        case SupportedTypes.Picklist:
          {
            var pickListProperty = new PicklistProperty { Name = propertyName, Value = new Picklist() };
            var crmAttr = new ContactAttribute(SupportedTypes.Picklist);
            // The options come from MetadataCache when present. Otherwise they come from the
            // attribute metadata and are cached under the property name, where GetPropertyType
            // will find them later.
            if (MetadataCache.ContainsKey(propertyName))
            {
              crmAttr = MetadataCache[propertyName] as PicklistContactAttribute;
            }
            else
            {
              var attrMetadata = CrmMetadataService.RetrieveAttributeMetadata(EntityName.contact.ToString(), propertyName) as PicklistAttributeMetadata;
              if (attrMetadata != null)
              {
                var options = new Dictionary<string, int>();
                // Options are keyed by their description, so the caller passes the label, not the
                // number. A duplicate description would make Dictionary.Add throw.
                attrMetadata.Options.ToList().ForEach(option => options.Add(option.Description, option.OptionValue));
                crmAttr = new PicklistContactAttribute(SupportedTypes.Picklist, options);
                MetadataCache.Add(propertyName, crmAttr);
              }
            }
            if (crmAttr is PicklistContactAttribute && !String.IsNullOrEmpty(strValue))
            {
              var picklistAttribute = crmAttr as PicklistContactAttribute;
              int val;
              // TryGetValue leaves val at 0 for an unknown label, and only positive option values
              // are accepted. For an unknown label a message is shown and the method returns
              // without adding the property.
              picklistAttribute.Options.TryGetValue(strValue, out val);
              if (val > 0)
              {
                pickListProperty.Value.Value = val;
                pickListProperty.Value.name = strValue;
              }
              else
              {
                CRMHelper.ShowMessage(String.Format("The picklist value ({0}) of the '{1}' property couldn't be recognized", propertyValue, propertyName));
                return;
              }
            }
            // When strValue is empty, or no picklist options were found, an empty Picklist is
            // still added.
            properties.Add(pickListProperty);
            break;
          }
      }
    }

    /// <summary>
    /// Add users to roles.
    /// </summary>
    /// <param name="users">The users.</param>
    /// <param name="roles">The roles.</param>
    protected override void AddUsersToRoles(IEnumerable<CRMUser> users, IEnumerable<CRMRole> roles)
    {
      ConditionalLog.Info("AddUsersToRoles(...). Started.", this, TimerAction.Start, "addUsersToRoles");

      // Every user is added to every role, one request per pair; for example, 3 users and 2 roles
      // send 6 requests. Each success drops the role's member list and the user's role list from
      // the caches, so both are re-read next time.
      foreach (CRMRole role in roles)
      {
        foreach (CRMUser user in users)
        {
          AddMemberListRequest request = new AddMemberListRequest();
          request.EntityId = user.ID;
          request.ListId = role.ID;

          try
          {
            CrmService.Execute(request);
            ConditionalLog.Info(String.Format("AddUsersToRoles(...). User {0} has been added to the {1} role.", user.Name, role.Name), this, TimerAction.Tick, "addUsersToRoles");
            MembersCache.Remove(role.Name);
            MemberOfCache.Remove(user.Name);
          }
          catch (Exception e)
          {
            // an error while adding one user won't affect adding others
            ConditionalLog.Error(String.Format("Couldn't add contact {0} to marketing list {1}.", user.Name, role.Name), e, this);
          }
        }
      }

      ConditionalLog.Info("AddUsersToRoles(...). Finished.", this, TimerAction.Stop, "addUsersToRoles");
    }

    /// <summary>
    /// Gets the type of the property.
    /// </summary>
    /// <param name="propertyName">Name of the property.</param>
    /// <returns></returns>
    public override SupportedTypes GetPropertyType(string propertyName)
    {
      Assert.ArgumentNotNullOrEmpty(propertyName, "propertyName");

      ConditionalLog.Info(String.Format("GetPropertyType({0}). Started.", propertyName), this, TimerAction.Start, "getPropertyType");

      SupportedTypes result;
      // A cache hit returns the stored type without contacting the service. Entries are cached by
      // AddPropertyToCollection and by the code below.
      if (MetadataCache.ContainsKey(propertyName))
      {
        var cachedAttribute = (ContactAttribute)MetadataCache[propertyName];
        result = cachedAttribute.Type;

        ConditionalLog.Info(String.Format("GetPropertyType({0}). Retrieved from cache.", propertyName), this, TimerAction.Tick, "getPropertyType");
      }
      else
      {
        AttributeMetadata attributeMetadata;
        Dictionary<string, int> options = null;
        try
        {
          attributeMetadata = CrmMetadataService.RetrieveAttributeMetadata(EntityName.contact.ToString(), propertyName);

          ConditionalLog.Info(String.Format("GetPropertyType({0}). Retrieved from CRM.", propertyName), this, TimerAction.Tick, "getPropertyType");
        }
        catch(Exception e)
        {
          ConditionalLog.Error(String.Format("Can't retrieve metadata for the {0} attribute.", propertyName), e, this);
          // Metadata failures are rethrown as ProviderException. Unlike most methods in this
          // class, this one does not hide the error.
          throw new ProviderException(String.Format("Can't retrieve metadata for the {0} attribute.", propertyName), e);
        }
        switch (attributeMetadata.Type)
        {
          // Memo and String map to String, and Decimal and Money both map to CrmMoney, so a
          // Decimal attribute is written as a CrmMoneyProperty by AddPropertyToCollection.
          case AttributeType.Memo:
          case AttributeType.String:
            result = SupportedTypes.String;
            break;
          case AttributeType.Boolean:
            result = SupportedTypes.CrmBoolean;
            break;
          case AttributeType.DateTime:
            result = SupportedTypes.CrmDateTime;
            break;
          case AttributeType.Float:
            result = SupportedTypes.CrmFloat;
            break;
          case AttributeType.Decimal:
          case AttributeType.Money:
            result = SupportedTypes.CrmMoney;
            break;
          case AttributeType.Integer:
            result = SupportedTypes.CrmNumber;
            break;
          case AttributeType.Picklist:
            result = SupportedTypes.Picklist;
            var picklistMetadata = attributeMetadata as PicklistAttributeMetadata;
            if (picklistMetadata != null)
            {
              options = new Dictionary<string, int>();
              picklistMetadata.Options.ToList().ForEach(option => options.Add(option.Description, option.OptionValue));
            }
            break;
          default:
            // An unsupported type is logged and thrown, and nothing is cached, so the next call
            // fetches the metadata again.
            ConditionalLog.Info(String.Format("The {0} attribute is of unsupported ({1}) type.", propertyName, attributeMetadata.Type), this, TimerAction.Tick, "getPropertyType");
            throw new ProviderException(String.Format("The {0} attribute is of unsupported ({1}) type.", propertyName, attributeMetadata.Type));
        }
        ContactAttribute newMd;

        // A picklist entry carries its options, so AddPropertyToCollection can map labels to
        // values without another metadata call.
        if (options != null)
          newMd = new PicklistContactAttribute(result, options);
        else
          newMd = new ContactAttribute(result);
        MetadataCache.Add(propertyName, newMd);
      }

      ConditionalLog.Info(String.Format("GetPropertyType({0}). Finished.", propertyName), this, TimerAction.Stop, "getPropertyType");

      return result;
    }

    /// <summary>
    /// Gets the value of the property.
    /// </summary>
    /// <param name="property">The property.</param>
    /// <returns></returns>
    protected object GetPropertyValue(Property property)
    {
      // fullname
      var stringProperty = property as StringProperty;
      // Checks the concrete property types in turn and returns the first match. A string value
      // comes back unchanged, even when it is null.
      if (stringProperty != null)
      {
        return stringProperty.Value;
      }

      // donotphone
      var booleanProperty = property as CrmBooleanProperty;
      if (booleanProperty != null && booleanProperty.Value.IsNullSpecified == false)
      {
        // Booleans come back as the strings "1" or "0", not as bool.
        return booleanProperty.Value.Value ? "1" : "0";
      }

      // birthdate
      var dateTimeProperty = property as CrmDateTimeProperty;
      if (dateTimeProperty != null && !String.IsNullOrEmpty(dateTimeProperty.Value.Value))
      {
        // The date text is parsed with DateTime.Parse in the current culture. The offset form
        // written by AddPropertyToCollection parses back into a DateTime.
        return DateTime.Parse(dateTimeProperty.Value.Value);
      }

      // sc_tongs
      var floatProperty = property as CrmFloatProperty;
      if (floatProperty != null && floatProperty.Value.IsNullSpecified == false)
      {
        return floatProperty.Value.Value;
      }

      // sc_income
      var moneyProperty = property as CrmMoneyProperty;
      if (moneyProperty != null && moneyProperty.Value.IsNullSpecified == false)
      {
        return moneyProperty.Value.Value;
      }

      // numberofchildren
      var numberProperty = property as CrmNumberProperty;
      if (numberProperty != null && numberProperty.Value.IsNullSpecified == false)
      {
        return numberProperty.Value.Value;
      }

      var picklistProperty = property as PicklistProperty;
      if (picklistProperty != null && picklistProperty.Value.IsNullSpecified == false)
      {
        // A picklist returns its label (name), not its numeric value, which matches the label form
        // AddPropertyToCollection accepts.
        return picklistProperty.Value.name;
      }
      // Any other property type, such as the contactid KeyProperty, yields null.
      return null;
    }

    /// <summary>
    /// Removes users from roles.
    /// </summary>
    /// <param name="users">The users.</param>
    /// <param name="roles">The roles.</param>
    protected override void RemoveUsersFromRoles(IEnumerable<CRMUser> users, IEnumerable<CRMRole> roles)
    {
      ConditionalLog.Info("RemoveUsersFromRoles(...). Started.", this, TimerAction.Start, "removeUsersFromRoles");

      // Mirrors AddUsersToRoles: one request per role and user pair, with the same cache removals
      // after each success.
      foreach (CRMRole role in roles)
      {
        foreach (CRMUser user in users)
        {
          RemoveMemberListRequest request = new RemoveMemberListRequest();
          request.EntityId = user.ID;
          request.ListId = role.ID;

          try
          {
            CrmService.Execute(request);
            ConditionalLog.Info(String.Format("RemoveUsersFromRoles(...). User {0} has been removed from {1} role.", user.Name, role.Name), this, TimerAction.Tick, "removeUsersFromRoles");
            MembersCache.Remove(role.Name);
            MemberOfCache.Remove(user.Name);
          }
          catch (Exception e)
          {
            // an error while removing one user won't affect removing others
            ConditionalLog.Error(String.Format("Couldn't remove contact {0} from marketing list {1}.", user.Name, role.Name), e, this);
          }
        }
      }

      ConditionalLog.Info("RemoveUsersFromRoles(...). Finished.", this, TimerAction.Stop, "removeUsersFromRoles");
    }
    #endregion CrmServiceWrapperBase Members

    #region Helper methods

    /// <summary>
    /// Queries list entities for listid and listname only. The caller's condition is combined with
    /// AND with a membertype of 2 and active state, so only active lists of the kind CreateRole
    /// makes are treated as roles.
    /// </summary>
    protected IEnumerable<list> GetMarketingLists(string propertyName, ConditionOperator conditionOperator, params object[] values)
    {
      ConditionExpression condition = new ConditionExpression();
      condition.AttributeName = propertyName;
      condition.Operator = conditionOperator;
      // The params values become the condition's value list: a single value for Equal, several for
      // In.
      condition.Values = values;

      ConditionExpression conditionMemberType = new ConditionExpression();
      conditionMemberType.AttributeName = "membertype";
      conditionMemberType.Operator = ConditionOperator.Equal;
      conditionMemberType.Values = new object[] { 2 };//dynamic marketing lists

      ConditionExpression conditionState = new ConditionExpression();
      conditionState.AttributeName = "statecode";
      conditionState.Operator = ConditionOperator.Equal;
      conditionState.Values = new object[] { "Active" };

      FilterExpression filter = new FilterExpression();
      filter.Conditions = new[] { condition, conditionMemberType, conditionState };
      filter.FilterOperator = LogicalOperator.And;

      string[] columns = new[] { "listid", "listname" };

      QueryExpression request = new QueryExpression();
      request.ColumnSet = new ColumnSet { Attributes = columns };
      request.Criteria = filter;
      request.EntityName = EntityName.list.ToString();

      try
      {
        BusinessEntityCollection marketingLists = CrmService.RetrieveMultiple(request);
        if (marketingLists != null)
        {
          // No dynamic-entity request is used here, so the entities are cast to the typed list
          // class.
          return marketingLists.BusinessEntities.Cast<list>();
        }
      }
      catch (Exception e)
      {
        ConditionalLog.Error("Couldn't get the marketing list(s) from CRM.", e, this);
      }

      // A null collection or any error returns an empty array, so callers such as GetRoleFromCrm
      // report no role instead of throwing.
      return new list[0];
    }

    protected CRMRole Convert(list item)
    {
      // Reads listid through .Value; the query above always requests listid.
      return new CRMRole(item.listname, item.listid.Value);
    }

    /// <summary>
    /// Combines with AND the caller's condition, active state, and a non-null, non-empty unique
    /// key, and returns contacts as dynamic entities. pagingInfo is passed on as given; the
    /// single-user and name-list lookups pass null.
    /// </summary>
    protected IEnumerable<DynamicEntity> GetContacts(PagingInfo pagingInfo, string propertyName, ConditionOperator conditionOperator, params object[] values)
    {
      ConditionExpression condition = new ConditionExpression();
      condition.AttributeName = propertyName;
      condition.Operator = conditionOperator;
      condition.Values = values;

      ConditionExpression conditionState = new ConditionExpression();
      conditionState.AttributeName = "statecode";
      conditionState.Operator = ConditionOperator.Equal;
      conditionState.Values = new object[] { "Active" };

      ConditionExpression conditionNull = new ConditionExpression();
      conditionNull.AttributeName = Settings.UniqueKeyProperty;
      conditionNull.Operator = ConditionOperator.NotNull;

      ConditionExpression conditionEmpty = new ConditionExpression();
      conditionEmpty.AttributeName = Settings.UniqueKeyProperty;
      conditionEmpty.Operator = ConditionOperator.NotEqual;
      conditionEmpty.Values = new object[] { String.Empty };

      FilterExpression filter = new FilterExpression();
      filter.Conditions = new[] { condition, conditionState, conditionNull, conditionEmpty };
      filter.FilterOperator = LogicalOperator.And;

      QueryExpression request = new QueryExpression();
      // All columns are fetched so that Convert can copy every returned attribute onto the user.
      request.ColumnSet = new AllColumns();
      request.Criteria = filter;
      request.EntityName = EntityName.contact.ToString();
      request.PageInfo = pagingInfo;

      RetrieveMultipleRequest retrieveMultipleRequest = new RetrieveMultipleRequest();
      retrieveMultipleRequest.Query = request;
      retrieveMultipleRequest.ReturnDynamicEntities = true;

      try
      {
        RetrieveMultipleResponse response = (RetrieveMultipleResponse)CrmService.Execute(retrieveMultipleRequest);
        if (response != null && response.BusinessEntityCollection != null)
        { 
          // The entities are cast to DynamicEntity, matching ReturnDynamicEntities set above.
          return response.BusinessEntityCollection.BusinessEntities.Cast<DynamicEntity>();
        }
      }
      catch (Exception e)
      {
        ConditionalLog.Error("Couldn't get contact(s) from CRM.", e, this);
      }

      // A null response or any error returns an empty array, which callers turn into null or an
      // empty result.
      return new DynamicEntity[0];
    }

    protected CRMUser Convert(DynamicEntity item)
    {
      // The unique key and contactid are cast with no fallback. Email, description, createdon and
      // lastusedincampaign fall back to empty text or DateTime.MinValue when absent.
      StringProperty userName = (StringProperty)item.Properties.ByName(Settings.UniqueKeyProperty);
      KeyProperty providerKey = (KeyProperty)item.Properties.ByName("contactid");
      StringProperty email = (item.Properties.ByName("emailaddress1") as StringProperty) ?? new StringProperty { Name = "emailaddress1", Value = String.Empty };
      StringProperty comment = (item.Properties.ByName("description") as StringProperty) ?? new StringProperty { Name = "description", Value = String.Empty };
      // The fallback date is DateTime.MinValue formatted in the current culture, which
      // DateTime.Parse below reads back in the same culture.
      CrmDateTimeProperty creationDate = (item.Properties.ByName("createdon") as CrmDateTimeProperty) ?? new CrmDateTimeProperty { Name = "createdon", Value = new CrmDateTime { Value = DateTime.MinValue.ToString() } };
      CrmDateTimeProperty lastActivityDate = (item.Properties.ByName("lastusedincampaign") as CrmDateTimeProperty) ?? new CrmDateTimeProperty { Name = "lastusedincampaign", Value = new CrmDateTime { Value = DateTime.MinValue.ToString() } };

      var user = new CRMUser(userName.Value, providerKey.Value.Value, email.Value, null, comment.Value, true, false, DateTime.Parse(creationDate.Value.Value), DateTime.Now, DateTime.Parse(lastActivityDate.Value.Value), DateTime.MinValue, DateTime.MinValue);

      // Every returned attribute is also copied onto the user by name through GetPropertyValue.
      // Types it does not handle, such as the contactid key, are stored as null.
      foreach (Property property in item.Properties)
      {
        user.SetPropertyValue(property.Name, GetPropertyValue(property));
      }

      return user;
    }
    #endregion Helper methods
  }
}
