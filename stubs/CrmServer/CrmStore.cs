// A stand-in for the CRM 3.0 web services: the in-memory records of contacts, marketing lists and
// list members, and the queries over them.
namespace CrmStandIn
{
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Linq;
  using System.Text;
  using System.Text.RegularExpressions;
  using System.Xml;

  using CRMSecurityProvider.crm.metadataservice;
  using CRMSecurityProvider.crm.webservice;

  using Record = System.Collections.Generic.Dictionary<string, CRMSecurityProvider.crm.webservice.Property>;

  public class CrmStore
  {
    private static readonly Dictionary<string, AttributeMetadata> ContactSchema = new[]
    {
      new AttributeMetadata { Name = "contactid", Type = AttributeType.PrimaryKey },
      new AttributeMetadata { Name = "firstname", Type = AttributeType.String },
      new AttributeMetadata { Name = "lastname", Type = AttributeType.String },
      new AttributeMetadata { Name = "fullname", Type = AttributeType.String },
      new AttributeMetadata { Name = "emailaddress1", Type = AttributeType.String },
      new AttributeMetadata { Name = "description", Type = AttributeType.Memo },
      new AttributeMetadata { Name = "donotphone", Type = AttributeType.Boolean },
      new AttributeMetadata { Name = "birthdate", Type = AttributeType.DateTime },
      new AttributeMetadata { Name = "numberofchildren", Type = AttributeType.Integer },
      new AttributeMetadata { Name = "creditlimit", Type = AttributeType.Money },
      new AttributeMetadata { Name = "address1_latitude", Type = AttributeType.Float },
      new PicklistAttributeMetadata { Name = "gendercode", Type = AttributeType.Picklist, Options = new[] { new Option { Description = "Male", OptionValue = 1 }, new Option { Description = "Female", OptionValue = 2 } } },
      new AttributeMetadata { Name = "parentcustomerid", Type = AttributeType.Customer }
    }.ToDictionary(attribute => attribute.Name, StringComparer.OrdinalIgnoreCase);

    private readonly Dictionary<string, List<Record>> entities = new Dictionary<string, List<Record>>
    {
      { "contact", new List<Record>() }, { "list", new List<Record>() }, { "listmember", new List<Record>() }
    };

    public static AttributeMetadata AttributeMetadata(string entityName, string attributeName)
    {
      AttributeMetadata metadata;
      // Only contact attributes in the fixed schema above are known here, while the real metadata
      // service describes every entity and attribute.
      if (entityName != "contact" || !ContactSchema.TryGetValue(attributeName, out metadata))
      {
        throw new ArgumentException(string.Format("The {0} entity has no {1} attribute.", entityName, attributeName));
      }

      return metadata;
    }

    public Guid Create(BusinessEntity entity)
    {
      var contact = entity as DynamicEntity;
      var marketingList = entity as list;
      Guid id;
      // Only contacts and marketing lists can be created here, while the real Create takes the
      // other entity types as well.
      if (contact != null && contact.Name == "contact")
      {
        Record record = contact.Properties.ToDictionary(property => property.Name, StringComparer.OrdinalIgnoreCase);
        id = record.ContainsKey("contactid") ? ((KeyProperty)record["contactid"]).Value.Value : Guid.NewGuid();
        if (this.Find("contact", id) != null)
        {
          throw new ArgumentException("A contact with the id " + id + " exists already.");
        }

        Set(record, new KeyProperty { Name = "contactid", Value = new Key { Value = id } });
        Set(record, new CrmDateTimeProperty { Name = "createdon", Value = new CrmDateTime { Value = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzzz") } });
        Set(record, new StringProperty { Name = "statecode", Value = "Active" });
        ComputeFullName(record);
        this.entities["contact"].Add(record);
      }
      else if (marketingList != null)
      {
        // A new list here always gets a fresh id and keeps only its name, member type and origin,
        // so other fields set on the list are dropped, unlike the real server.
        id = Guid.NewGuid();
        var record = new Record(StringComparer.OrdinalIgnoreCase);
        Set(record, new KeyProperty { Name = "listid", Value = new Key { Value = id } });
        Set(record, new StringProperty { Name = "listname", Value = marketingList.listname });
        Set(record, new CrmNumberProperty { Name = "membertype", Value = marketingList.membertype });
        Set(record, new PicklistProperty { Name = "createdfromcode", Value = marketingList.createdfromcode });
        Set(record, new StringProperty { Name = "statecode", Value = "Active" });
        this.entities["list"].Add(record);
      }
      else
      {
        throw new NotSupportedException("The stand-in creates contacts and marketing lists only.");
      }

      return id;
    }

    public Response Execute(Request request)
    {
      if (request is WhoAmIRequest)
      {
        return new WhoAmIResponse();
      }

      var retrieve = request as RetrieveMultipleRequest;
      if (retrieve != null)
      {
        return new RetrieveMultipleResponse { BusinessEntityCollection = this.RetrieveMultiple((QueryExpression)retrieve.Query, retrieve.ReturnDynamicEntities) };
      }

      var listState = request as SetStateListRequest;
      if (listState != null)
      {
        Set(this.Get("list", listState.EntityId), new StringProperty { Name = "statecode", Value = listState.ListState.ToString() });
        return new SetStateListResponse();
      }

      var contactState = request as SetStateContactRequest;
      if (contactState != null)
      {
        Set(this.Get("contact", contactState.EntityId), new StringProperty { Name = "statecode", Value = contactState.ContactState.ToString() });
        return new SetStateContactResponse();
      }

      var add = request as AddMemberListRequest;
      if (add != null)
      {
        this.Get("list", add.ListId);
        this.Get("contact", add.EntityId);
        if (!this.entities["listmember"].Any(member => IsMember(member, add.ListId, add.EntityId)))
        {
          var member = new Record(StringComparer.OrdinalIgnoreCase);
          Set(member, new KeyProperty { Name = "listmemberid", Value = new Key { Value = Guid.NewGuid() } });
          Set(member, new KeyProperty { Name = "listid", Value = new Key { Value = add.ListId } });
          Set(member, new KeyProperty { Name = "entityid", Value = new Key { Value = add.EntityId } });
          this.entities["listmember"].Add(member);
        }

        return new AddMemberListResponse();
      }

      var remove = request as RemoveMemberListRequest;
      if (remove != null)
      {
        this.entities["listmember"].RemoveAll(member => IsMember(member, remove.ListId, remove.EntityId));
        return new RemoveMemberListResponse();
      }

      var update = request as UpdateRequest;
      var target = update == null ? null : update.Target as TargetUpdateDynamic;
      if (target != null && target.Entity.Name == "contact")
      {
        var key = (KeyProperty)target.Entity.Properties.First(property => property.Name == "contactid");
        Record record = this.Get("contact", key.Value.Value);
        foreach (Property property in target.Entity.Properties)
        {
          Set(record, property);
        }

        ComputeFullName(record);
        return new UpdateResponse();
      }

      // Only the request kinds above are served here, and Update only for contacts, while the real
      // Execute accepts many more requests.
      throw new NotSupportedException("The stand-in doesn't serve " + request.GetType().Name + ".");
    }

    /// <summary>
    /// Answers a query with dynamic entities, or with typed marketing lists.
    /// </summary>
    public BusinessEntityCollection RetrieveMultiple(QueryExpression query, bool returnDynamicEntities)
    {
      // Typed results come only for marketing lists here, while the real service returns typed
      // entities of any type when dynamic entities are not asked for.
      if (!returnDynamicEntities && query.EntityName != "list")
      {
        throw new NotSupportedException("The stand-in returns typed entities for marketing lists only.");
      }

      List<Record> rows = this.Select(query).ToList();
      int total = rows.Count;
      PagingInfo paging = query.PageInfo;
      if (paging != null && paging.Count > 0)
      {
        rows = rows.Skip((paging.PageNumber - 1) * paging.Count).Take(paging.Count).ToList();
      }

      var columns = query.ColumnSet as ColumnSet;
      var entities = rows.Select(row => row.Values.Where(property => columns == null || columns.Attributes.Contains(property.Name, StringComparer.OrdinalIgnoreCase)).Select(Label).ToArray())
        .Select(properties => returnDynamicEntities ? new DynamicEntity { Name = query.EntityName, Properties = properties } : (BusinessEntity)ToList(properties));
      return new BusinessEntityCollection
      {
        BusinessEntities = entities.ToArray(),
        MoreRecords = paging != null && paging.Count > 0 && paging.PageNumber * paging.Count < total,
        PagingCookie = paging == null ? null : paging.PageNumber.ToString(CultureInfo.InvariantCulture)
      };
    }

    /// <summary>
    /// Answers FetchXML: an entity with attributes, filters and link-entities, or a count.
    /// </summary>
    public string Fetch(string fetchXml)
    {
      var document = new XmlDocument();
      document.LoadXml(fetchXml);
      var entity = (XmlElement)document.SelectSingleNode("fetch/entity");
      LinkEntity root = ReadFetchLink(entity);
      var query = new QueryExpression { EntityName = root.LinkToEntityName, Criteria = root.LinkCriteria, LinkEntities = root.LinkEntities };
      List<Record> rows = this.Select(query).ToList();

      var result = new StringBuilder("<resultset>");
      // Of the aggregates, only a count is answered here, while real FetchXML also has sum, avg,
      // min and max.
      var count = (XmlElement)entity.SelectSingleNode("attribute[@aggregate='count']");
      if (count != null)
      {
        result.AppendFormat("<result><{0}>{1}</{0}></result>", count.GetAttribute("alias"), rows.Count);
      }
      else
      {
        foreach (Record row in rows)
        {
          result.Append("<result>");
          foreach (XmlElement attribute in entity.SelectNodes("attribute"))
          {
            string value = Text(row, attribute.GetAttribute("name"));
            if (value != null)
            {
              result.AppendFormat("<{0}>{1}</{0}>", attribute.GetAttribute("name"), System.Security.SecurityElement.Escape(value));
            }
          }

          result.Append("</result>");
        }
      }

      return result.Append("</resultset>").ToString();
    }

    /// <summary>
    /// The link-type attribute is not read, so every link-entity acts as an inner join here, while
    /// real FetchXML also offers outer joins.
    /// </summary>
    private static LinkEntity ReadFetchLink(XmlElement element)
    {
      return new LinkEntity
      {
        LinkToEntityName = element.GetAttribute("name"),
        LinkToAttributeName = element.GetAttribute("from"),
        LinkFromAttributeName = element.GetAttribute("to"),
        LinkCriteria = ReadFetchFilter((XmlElement)element.SelectSingleNode("filter")),
        LinkEntities = element.SelectNodes("link-entity").Cast<XmlElement>().Select(ReadFetchLink).ToArray()
      };
    }

    private static FilterExpression ReadFetchFilter(XmlElement element)
    {
      if (element == null)
      {
        return null;
      }

      // Fetch conditions know only eq, ne, like and not-null here, and any other operator fails
      // the dictionary lookup with an exception, while real FetchXML also has in, gt, lt and
      // others.
      var operators = new Dictionary<string, ConditionOperator> { { "eq", ConditionOperator.Equal }, { "ne", ConditionOperator.NotEqual }, { "like", ConditionOperator.Like }, { "not-null", ConditionOperator.NotNull } };
      return new FilterExpression
      {
        FilterOperator = element.GetAttribute("type") == "or" ? LogicalOperator.Or : LogicalOperator.And,
        Conditions = element.SelectNodes("condition").Cast<XmlElement>().Select(condition => new ConditionExpression
        {
          AttributeName = condition.GetAttribute("attribute"),
          Operator = operators[condition.GetAttribute("operator")],
          Values = new object[] { condition.GetAttribute("value") }
        }).ToArray()
      };
    }

    private IEnumerable<Record> Select(QueryExpression query)
    {
      List<Record> rows;
      if (!this.entities.TryGetValue(query.EntityName, out rows))
      {
        throw new ArgumentException("The stand-in has no " + query.EntityName + " entity.");
      }

      return rows.Where(row => this.Matches(row, query.Criteria, query.LinkEntities));
    }

    /// <summary>
    /// An inner join seen from the outer record: true when a linked record matches.
    /// </summary>
    private bool Joins(Record row, LinkEntity link)
    {
      string key = Text(row, link.LinkFromAttributeName);
      return this.entities[link.LinkToEntityName].Any(linked => key != null && string.Equals(key, Text(linked, link.LinkToAttributeName), StringComparison.OrdinalIgnoreCase)
        && this.Matches(linked, link.LinkCriteria, link.LinkEntities));
    }

    /// <summary>
    /// True when the record meets the filter and every link joins it.
    /// </summary>
    private bool Matches(Record row, FilterExpression filter, LinkEntity[] links)
    {
      return Matches(row, filter) && (links ?? new LinkEntity[0]).All(link => this.Joins(row, link));
    }

    private static bool Matches(Record row, FilterExpression filter)
    {
      if (filter == null || filter.Conditions == null)
      {
        return true;
      }

      Func<ConditionExpression, bool> matches = condition => Matches(Text(row, condition.AttributeName), condition.Operator, (condition.Values ?? new object[0]).Select(value => System.Convert.ToString(value, CultureInfo.InvariantCulture)));
      return filter.FilterOperator == LogicalOperator.Or ? filter.Conditions.Any(matches) : filter.Conditions.All(matches);
    }

    /// <summary>
    /// Compares as SQL Server does: without regard to case, and a missing value matches nothing.
    /// </summary>
    private static bool Matches(string value, ConditionOperator conditionOperator, IEnumerable<string> values)
    {
      if (value == null)
      {
        return false;
      }

      switch (conditionOperator)
      {
        case ConditionOperator.Equal:
        case ConditionOperator.In:
          return values.Contains(value, StringComparer.OrdinalIgnoreCase);
        case ConditionOperator.NotEqual:
          return !values.Contains(value, StringComparer.OrdinalIgnoreCase);
        case ConditionOperator.Like:
          // Only % and _ are wildcards here, while a SQL Server LIKE pattern also takes bracketed
          // character sets.
          return values.Any(pattern => Regex.IsMatch(value, "^" + Regex.Escape(pattern).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline));
        default:
          return true;
      }
    }

    private static string Text(Record row, string attributeName)
    {
      Property property;
      if (attributeName == null || !row.TryGetValue(attributeName, out property))
      {
        return null;
      }

      object value = property.GetType().GetField("Value").GetValue(property);
      if (value == null || value is string)
      {
        return (string)value;
      }

      var isNull = value.GetType().GetField("IsNull");
      if (isNull != null && (bool)isNull.GetValue(value))
      {
        return null;
      }

      value = value.GetType().GetField("Value").GetValue(value);
      return value is bool ? ((bool)value ? "1" : "0") : System.Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Gives a picklist value its label, as CRM returns it.
    /// </summary>
    private static Property Label(Property property)
    {
      var picklist = property as PicklistProperty;
      AttributeMetadata metadata;
      if (picklist != null && picklist.Value != null && ContactSchema.TryGetValue(picklist.Name, out metadata) && metadata is PicklistAttributeMetadata)
      {
        // Labels are found only in the contact schema above, whatever entity the property came
        // from, while the real server labels every picklist.
        picklist.Value.name = ((PicklistAttributeMetadata)metadata).Options.Where(option => option.OptionValue == picklist.Value.Value).Select(option => option.Description).FirstOrDefault();
      }

      return property;
    }

    private static list ToList(Property[] properties)
    {
      var record = properties.ToDictionary(property => property.Name);
      Property value;
      return new list
      {
        listid = record.TryGetValue("listid", out value) ? ((KeyProperty)value).Value : null,
        listname = record.TryGetValue("listname", out value) ? ((StringProperty)value).Value : null,
        membertype = record.TryGetValue("membertype", out value) ? ((CrmNumberProperty)value).Value : null,
        createdfromcode = record.TryGetValue("createdfromcode", out value) ? ((PicklistProperty)value).Value : null
      };
    }

    private static bool IsMember(Record member, Guid listId, Guid entityId)
    {
      return ((KeyProperty)member["listid"]).Value.Value == listId && ((KeyProperty)member["entityid"]).Value.Value == entityId;
    }

    private static void ComputeFullName(Record record)
    {
      string fullName = (Text(record, "firstname") + " " + Text(record, "lastname")).Trim();
      Set(record, new StringProperty { Name = "fullname", Value = fullName });
    }

    private static void Set(Record record, Property property)
    {
      record[property.Name] = property;
    }

    private Record Find(string entityName, Guid id)
    {
      return this.entities[entityName].FirstOrDefault(row => string.Equals(Text(row, entityName + "id"), id.ToString(), StringComparison.OrdinalIgnoreCase));
    }

    private Record Get(string entityName, Guid id)
    {
      Record record = this.Find(entityName, id);
      if (record == null)
      {
        throw new ArgumentException(string.Format("No {0} has the id {1}.", entityName, id));
      }

      return record;
    }
  }
}
