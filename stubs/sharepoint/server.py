#!/usr/bin/env python3
"""Stand-in for a SharePoint site and its sign-in token service (python3 standard library only).

It is not SharePoint: it answers, on one loopback port, the calls that the library's SharePoint
clients make (src/Ixvazo/*ServiceClient.cs, SharePointListClient, ViewRequest, DirectoryAdminClient.cs,
SharePointDocumentClient, WsTrustTokenClient) and keeps what they change in memory:
  - SOAP web services under /_vti_bin/: Lists.asmx (lists, fields, items, attachments, field
    versions, content types, check-in/out), Views.asmx, Webs.asmx (site columns, content types,
    sub-sites, list templates), UserGroup.asmx (users, groups, role definitions and assignments),
    Permissions.asmx (permissions from the role assignments), Versions.asmx (document versions),
    Authentication.asmx (form sign-in, answered with a session cookie) and /_vti_adm/Admin.asmx
    (sub-site creation and removal);
  - FrontPage RPC (POST /_vti_bin/_vti_aut/author.dll) for document libraries, and GET of files
    and attachments (with Range);
  - a WS-Trust security token service at /sts. The sign-in service is not rebuilt: a request
    whose WS-Security header holds a signed SAML assertion (the signature is not checked) for a
    user of the site gets a new, unsigned SAML assertion for that user and the request's
    AppliesTo; any other request gets a FailedAuthentication fault.
Requests need HTTP Basic credentials of the account given with --account, or the cookie of a form
sign-in. Usage: server.py [--port 10810] [--account alice:alice-pw]
"""
import argparse, base64, datetime, html, re, threading, urllib.parse, uuid
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from xml.sax.saxutils import escape, quoteattr

SP = "http://schemas.microsoft.com/sharepoint/soap/"
LOCK = threading.Lock()
ACCOUNT = ("alice", "alice-pw")
SESSIONS = set()


class Fault(Exception):
    def __init__(self, text, code="0x82000006"):
        super().__init__(text)
        self.code = code


def now():
    return datetime.datetime.utcnow().strftime("%Y-%m-%dT%H:%M:%SZ")


def guid():
    return "{" + str(uuid.uuid4()).upper() + "}"


def local(tag):
    return tag.rsplit("}", 1)[-1]


def attrs(d):
    return "".join(" %s=%s" % (k, quoteattr(str(v))) for k, v in d.items() if v is not None)


def truth(v):
    return str(v).strip().lower() in ("true", "1")


def encode_name(name):
    return "".join(c if c.isalnum() or c in "_-" else "_x%04x_" % ord(c) for c in name)


# ---------------------------------------------------------------- site state
BASE_FIELDS = [("ID", "Counter", "ID", True), ("Title", "Text", "Title", False),
               ("Created", "DateTime", "Created", True), ("Modified", "DateTime", "Modified", True),
               ("Author", "User", "Created By", True), ("Editor", "User", "Modified By", True),
               ("Attachments", "Attachments", "Attachments", True)]
DOC_FIELDS = [("FileLeafRef", "File", "Name", False), ("LinkFilename", "Computed", "Name", True),
              ("FileRef", "Lookup", "URL Path", True), ("FSObjType", "Lookup", "Item Type", True),
              ("Created_x0020_Date", "Lookup", "Created", True), ("Last_x0020_Modified", "Lookup", "Modified", True),
              ("CheckoutUser", "User", "Checked Out To", True), ("owshiddenversion", "Integer", "owshiddenversion", True),
              ("UniqueId", "Lookup", "Unique Id", True)]
TEMPLATES = [("GenericList", "Custom List", 100, 0), ("DocumentLibrary", "Document Library", 101, 1),
             ("Announcements", "Announcements", 104, 0), ("Contacts", "Contacts", 105, 0),
             ("Events", "Calendar", 106, 0), ("Tasks", "Tasks", 107, 0)]
ROLE_TYPES = {"Full Control": "Administrator", "Contribute": "Contributor", "Read": "Reader"}


def field(name, ftype="Text", display=None, read_only=False, **extra):
    f = {"Name": name, "StaticName": name, "ColName": "nvarchar%d" % (abs(hash(name)) % 90 + 1),
         "Type": ftype, "DisplayName": display or name, "ReadOnly": "TRUE" if read_only else "FALSE",
         "Required": "FALSE", "Hidden": "FALSE", "FromBaseType": "FALSE", "ID": guid()}
    f.update(extra)
    return f


class Site:
    def __init__(self):
        self.lists = {}
        self.columns = [field("Title", "Text", "Title", FromBaseType="TRUE")]
        self.ctypes = [{"ID": "0x01", "Name": "Item", "Group": "List Content Types", "Description": "Create a new list item.",
                        "Version": "0", "Fields": [field("Title")]},
                       {"ID": "0x0101", "Name": "Document", "Group": "Document Content Types",
                        "Description": "Create a new document.", "Version": "0", "Fields": [field("Title"), field("FileLeafRef", "File", "Name")]}]
        self.webs = {}
        self.users = {}
        self.groups = {}
        self.roles = {}
        self.next_id = 1
        for name, mask in (("Full Control", -1), ("Contribute", 1011028719), ("Read", 138612833)):
            self.roles[name] = {"ID": str(1073741825 + len(self.roles)), "Name": name, "Description": name, "Mask": mask,
                                "Type": ROLE_TYPES[name], "Hidden": "False", "groups": set(), "users": set()}
        self.add_user(ACCOUNT[0], ACCOUNT[0], "", "", admin=True)
        self.roles["Full Control"]["users"].add(ACCOUNT[0])
        self.add_list("Shared Documents", "", 101)

    def new_id(self):
        self.next_id += 1
        return str(self.next_id)

    # users, groups and roles
    def add_user(self, login, name, email, notes, admin=False):
        if login not in self.users:
            self.users[login] = {"ID": self.new_id(), "Sid": "S-1-5-21-%d" % abs(hash(login)), "Name": name or login, "LoginName": login,
                                 "Email": email, "Notes": notes, "IsSiteAdmin": "True" if admin else "False", "IsDomainGroup": "False"}
        return self.users[login]

    def user(self, login):
        if login not in self.users:
            raise Fault("User cannot be found.", "0x80131600")
        return self.users[login]

    def group(self, name):
        if name not in self.groups:
            raise Fault("Group cannot be found.", "0x80131600")
        return self.groups[name]

    def role(self, name):
        if name not in self.roles:
            raise Fault("Cannot find a role definition with the name %s." % name, "0x80131600")
        return self.roles[name]

    def masks(self):
        """Member -> (is user, mask) from the role assignments."""
        out = {}
        for r in self.roles.values():
            for g in r["groups"]:
                out[("g", g)] = out.get(("g", g), 0) | r["Mask"]
            for u in r["users"]:
                out[("u", u)] = out.get(("u", u), 0) | r["Mask"]
        return out

    # lists
    def add_list(self, title, description, template):
        if any(l["Title"].lower() == title.lower() for l in self.lists.values()):
            raise Fault("A list, survey, discussion board, or document library with the specified title already exists in this Web site.", "0x81020012")
        base_type = next((t[3] for t in TEMPLATES if t[2] == template), 0)
        url = title.replace(" ", "") if base_type == 0 else title
        lst = {"ID": guid(), "Title": title, "Description": description, "ServerTemplate": template, "BaseType": base_type,
               "Created": now(), "Modified": now(), "Hidden": "False", "url": ("Lists/" + url) if base_type == 0 else url,
               "fields": [field(n, t, d, ro, FromBaseType="TRUE") for n, t, d, ro in BASE_FIELDS + (DOC_FIELDS if base_type else [])],
               "items": {}, "next": 1, "attachments": {}, "versions": {}, "views": [], "ctypes": [],
               "regional": {"Language": "1033", "Locale": "1033", "CalendarType": "1", "TimeZone": "0", "SortOrder": "2070"}}
        lst["fields"][1]["Required"] = "TRUE"
        parent = next(c for c in self.ctypes if c["ID"] == ("0x0101" if base_type else "0x01"))
        lst["ctypes"].append(dict(parent, ID=parent["ID"] + "00" + uuid.uuid4().hex.upper(), Fields=list(parent["Fields"])))
        self.lists[lst["ID"]] = lst
        add_view(lst, "All Items", ["LinkTitle"] if not base_type else ["DocIcon", "LinkFilename", "Modified", "Editor"], "", 30, "HTML", True)
        return lst

    def find_list(self, name):
        for l in self.lists.values():
            if name in (l["ID"], l["Title"]) or name.strip("{}").upper() == l["ID"].strip("{}") or name.rstrip("/").endswith("/" + l["url"]) or name == l["url"]:
                return l
        raise Fault("List does not exist.\n\nThe page you selected contains a list that does not exist.  It may have been deleted by another user.", "0x82000006")

    def library_of(self, path):
        """The document library and the path inside it for a server-relative document path."""
        path = path.strip("/")
        for l in self.lists.values():
            if l["BaseType"] == 1 and (path == l["url"] or path.startswith(l["url"] + "/")):
                return l, path[len(l["url"]) + 1:]
        raise Fault("There is no Web named \"/%s\"." % path)


def add_view(lst, display, fields, query, row_limit, vtype, default):
    if default:
        for v in lst["views"]:
            v["DefaultView"] = "FALSE"
    base = lst["url"] + ("/Forms/" if lst["BaseType"] == 1 else "/")
    view = {"Name": guid(), "DisplayName": display, "Type": vtype.upper(), "DefaultView": "TRUE" if default or not lst["views"] else "FALSE",
            "Url": "/" + base + display.replace(" ", "") + ".aspx", "fields": fields, "query": query, "rows": row_limit}
    lst["views"].append(view)
    return view


def view_xml(v, full=True):
    inner = ""
    if full:
        inner = "<Query>%s</Query><ViewFields>%s</ViewFields><RowLimit Paged=\"TRUE\">%s</RowLimit>" % (
            v["query"], "".join("<FieldRef Name=%s />" % quoteattr(f) for f in v["fields"]), v["rows"])
    return "<View%s>%s</View>" % (attrs({k: v[k] for k in ("Name", "DefaultView", "Type", "DisplayName", "Url")}), inner)


def field_xml(f):
    default = f.get("Default")
    a = {k: v for k, v in f.items() if k != "Default"}
    return "<Field%s>%s</Field>" % (attrs(a), "" if default is None else "<Default>%s</Default>" % escape(default))


def list_xml(l, with_fields=False):
    a = {"ID": l["ID"], "Title": l["Title"], "Description": l["Description"], "DefaultViewUrl": next(v["Url"] for v in l["views"] if v["DefaultView"] == "TRUE"),
         "Created": l["Created"], "Modified": l["Modified"], "ItemCount": len(l["items"]), "BaseType": l["BaseType"],
         "ServerTemplate": l["ServerTemplate"], "Hidden": l["Hidden"], "EnableVersioning": "True"}
    a.update(l.get("props", {}))
    inner = ""
    if with_fields:
        inner = "<Fields>%s</Fields><RegionalSettings>%s</RegionalSettings>" % (
            "".join(field_xml(f) for f in l["fields"]), "".join("<%s>%s</%s>" % (k, v, k) for k, v in l["regional"].items()))
    return "<List%s>%s</List>" % (attrs(a), inner)


def ctype_xml(c, with_fields=True):
    a = {k: c[k] for k in ("ID", "Name", "Group", "Description", "Version")}
    return "<ContentType%s>%s</ContentType>" % (attrs(a), "<Fields>%s</Fields>" % "".join(field_xml(f) for f in c["Fields"]) if with_fields else "")


def apply_fields(fields, new, update, delete):
    """Applies UpdateList / UpdateColumns / UpdateContentType field methods; returns results."""
    out = []
    for kind, el in (("New", new), ("Update", update), ("Delete", delete)):
        if el is None:
            continue
        for method in el.iter():
            if local(method.tag) != "Method":
                continue
            f = next((c for c in method if local(c.tag) == "Field"), None)
            if f is None:
                continue
            name = f.get("Name") or f.get("StaticName") or encode_name(f.get("DisplayName", ""))
            old = next((x for x in fields if x["Name"] == name or x["DisplayName"] == name), None)
            if kind == "New":
                if old is not None:
                    raise Fault("A duplicate field name \"%s\" was found." % name, "0x81020014")
                fields.append(field(name, f.get("Type", "Text"), f.get("DisplayName", name),
                                    **{k: v for k, v in f.attrib.items() if k not in ("Name", "Type", "DisplayName")}))
            elif old is None:
                raise Fault("Field \"%s\" does not exist." % name, "0x81020014")
            elif kind == "Update":
                old.update({k: v for k, v in f.attrib.items() if k != "Name"})
            else:
                fields.remove(old)
            out.append("<Method ID=%s><ErrorCode>0x00000000</ErrorCode></Method>" % quoteattr(method.get("ID", "")))
    return out


# ---------------------------------------------------------------- list items and CAML
def item_value(item, name):
    return str(item.get(name, ""))


def caml_match(item, where):
    if where is None:
        return True
    op = local(where.tag)
    kids = list(where)
    if op in ("And", "Or"):
        results = [caml_match(item, k) for k in kids]
        return all(results) if op == "And" else any(results)
    ref = next((k for k in kids if local(k.tag) == "FieldRef"), None)
    val = next((k for k in kids if local(k.tag) == "Value"), None)
    have = item_value(item, ref.get("Name")) if ref is not None else ""
    have = have.split(";#", 1)[-1]
    want = "".join(val.itertext()) if val is not None else ""
    if op == "IsNull":
        return have == ""
    if op == "IsNotNull":
        return have != ""
    if op in ("Contains", "BeginsWith"):
        return want in have if op == "Contains" else have.startswith(want)
    num = val is not None and val.get("Type") in ("Counter", "Integer", "Number")
    a, b = (float(have or 0), float(want or 0)) if num else (have, want)
    return {"Eq": a == b, "Neq": a != b, "Gt": a > b, "Lt": a < b, "Geq": a >= b, "Leq": a <= b}.get(op, False)


def select_items(lst, query, view_fields, row_limit, options):
    where = order = None
    if query is not None:
        q = next((c for c in query.iter() if local(c.tag) == "Where"), None)
        where = list(q)[0] if q is not None and len(q) else None
        order = next((c for c in query.iter() if local(c.tag) == "OrderBy"), None)
    folder = start = None
    if options is not None:
        for o in options.iter():
            if local(o.tag) == "Folder" and (o.text or "").strip():
                folder = o.text.strip().strip("/")
            if local(o.tag) == "Paging":
                m = re.search(r"p_ID=(\d+)", o.get("ListItemCollectionPositionNext", ""))
                start = int(m.group(1)) if m else None
    items = [i for i in lst["items"].values() if caml_match(i, where)]
    if folder is not None:
        items = [i for i in items if i.get("FileDirRef", "").split(";#")[-1].strip("/") in (folder, lst["url"] + "/" + folder)]
    elif lst["BaseType"] == 1:
        items = [i for i in items if i.get("FileDirRef", "").split(";#")[-1].strip("/") == lst["url"]]
    key = "ID"
    desc = False
    if order is not None and len(order):
        key = order[0].get("Name", "ID")
        desc = truth(order[0].get("Ascending", "TRUE")) is False
    items.sort(key=lambda i: (int(i["ID"]) if key == "ID" else item_value(i, key)), reverse=desc)
    if start is not None:
        items = [i for i in items if int(i["ID"]) > start]
    limit = int(row_limit) if str(row_limit or "").strip().isdigit() and int(row_limit) > 0 else 100
    more = len(items) > limit
    items = items[:limit]
    names = None
    if view_fields is not None:
        names = [r.get("Name") for r in view_fields.iter() if local(r.tag) == "FieldRef"]
        names = (names + ["ID"]) if names else None
    rows = []
    for i in items:
        shown = {k: v for k, v in i.items() if not k.startswith("_") and (names is None or k in names or k in ("ID", "FileRef", "FSObjType", "UniqueId"))}
        rows.append("<z:row%s />" % attrs({"ows_" + k: v for k, v in shown.items()}))
    nxt = "Paged=TRUE&p_ID=%s" % items[-1]["ID"] if more else None
    return ('<listitems xmlns:s="uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882" xmlns:dt="uuid:C2F41010-65B3-11d1-A29F-00AA00C14882" '
            'xmlns:rs="urn:schemas-microsoft-com:rowset" xmlns:z="#RowsetSchema"><rs:data%s>%s</rs:data></listitems>'
            % (attrs({"ItemCount": len(rows), "ListItemCollectionPositionNext": nxt}), "".join(rows)))


def new_item(lst, values, user):
    iid = lst["next"]
    lst["next"] += 1
    item = {"ID": str(iid), "Title": "", "Created": now(), "Modified": now(), "Author": "1;#" + user, "Editor": "1;#" + user,
            "Attachments": "0", "owshiddenversion": "1", "UniqueId": "%d;#%s" % (iid, guid())}
    item.update(values)
    lst["items"][str(iid)] = item
    lst["versions"][str(iid)] = [dict(item)]
    lst["Modified"] = now()
    return item


def update_batch(lst, batch, user):
    results = []
    stop = batch.get("OnError", "Continue") == "Return"
    for m in batch:
        if local(m.tag) != "Method":
            continue
        cmd = m.get("Cmd", "")
        values = {f.get("Name"): "".join(f.itertext()) for f in m if local(f.tag) == "Field"}
        rid = "%s,%s" % (m.get("ID", ""), cmd)
        try:
            if cmd == "New":
                values.pop("ID", None)
                item = new_item(lst, values, user)
            elif cmd in ("Update", "Delete", "Moderate"):
                item = lst["items"].get(values.get("ID", ""))
                if item is None:
                    raise Fault("Item does not exist. It may have been deleted by another user.", "0x81020016")
                if cmd == "Delete":
                    del lst["items"][item["ID"]]
                    lst["attachments"].pop(item["ID"], None)
                else:
                    item.update(values)
                    item["Modified"] = now()
                    item["Editor"] = "1;#" + user
                    item["owshiddenversion"] = str(int(item["owshiddenversion"]) + 1)
                    lst["versions"][item["ID"]].append(dict(item))
            else:
                raise Fault("Invalid command \"%s\"." % cmd, "0x81020026")
            row = "" if cmd == "Delete" else "<z:row%s />" % attrs({"ows_" + k: v for k, v in item.items() if not k.startswith("_")})
            results.append("<Result ID=%s><ErrorCode>0x00000000</ErrorCode>%s</Result>" % (quoteattr(rid), row))
        except Fault as f:
            results.append("<Result ID=%s><ErrorCode>%s</ErrorCode><ErrorText>%s</ErrorText></Result>" % (quoteattr(rid), f.code, escape(str(f))))
            if stop:
                break
    lst["Modified"] = now()
    return ('<Results xmlns:z="#RowsetSchema">%s</Results>' % "".join(results))


# ---------------------------------------------------------------- SOAP operations
def t(p, name, default=""):
    el = p.get(name)
    return default if el is None else "".join(el.itertext())


def x(p, name):
    el = p.get(name)
    kids = list(el) if el is not None else []
    return kids[0] if kids else None


def wrap(method, inner):
    return "<%s>%s</%s>" % (method, inner, method)


def users_xml(logins):
    return "<Users>%s</Users>" % "".join("<User%s />" % attrs(SITE.users[u]) for u in sorted(logins) if u in SITE.users)


def groups_xml(names):
    return "<Groups>%s</Groups>" % "".join(
        "<Group%s />" % attrs({"ID": g["ID"], "Name": g["Name"], "Description": g["Description"], "OwnerID": g["Owner"],
                               "OwnerIsUser": g["OwnerIsUser"]}) for g in (SITE.groups[n] for n in sorted(names)))


def roles_xml(names):
    return "<Roles>%s</Roles>" % "".join(
        "<Role%s />" % attrs({"ID": r["ID"], "Name": r["Name"], "Description": r["Description"], "Hidden": r["Hidden"], "Type": r["Type"],
                              "BasePermissions": "FullMask" if r["Mask"] == -1 else str(r["Mask"])}) for r in (SITE.roles[n] for n in names))


def users_info(p):
    el = x(p, "usersInfoXml")
    out = []
    for u in ([] if el is None else el.iter()):
        if local(u.tag) == "User":
            out.append(SITE.add_user(u.get("LoginName"), u.get("Name"), u.get("Email", ""), u.get("Notes", ""))["LoginName"])
    return out


def add_group(p):
    name = t(p, "groupName")
    if name in SITE.groups:
        raise Fault("The specified name is already in use.", "0x80131600")
    owner = t(p, "ownerIdentifier")
    SITE.add_user(t(p, "defaultUserLoginName"), "", "", "")
    SITE.groups[name] = {"ID": SITE.new_id(), "Name": name, "Description": t(p, "description"), "Owner": owner,
                         "OwnerIsUser": "True" if t(p, "ownerType") == "User" else "False", "users": {t(p, "defaultUserLoginName")}}


def update_group(p):
    g = SITE.group(t(p, "oldGroupName"))
    del SITE.groups[g["Name"]]
    g.update(Name=t(p, "groupName"), Description=t(p, "description"), Owner=t(p, "ownerIdentifier"),
             OwnerIsUser="True" if t(p, "ownerType") == "User" else "False")
    SITE.groups[g["Name"]] = g
    for r in SITE.roles.values():
        if t(p, "oldGroupName") in r["groups"]:
            r["groups"].discard(t(p, "oldGroupName"))
            r["groups"].add(g["Name"])


def remove_group(p):
    SITE.group(t(p, "groupName"))
    del SITE.groups[t(p, "groupName")]
    for r in SITE.roles.values():
        r["groups"].discard(t(p, "groupName"))


def add_role(p):
    name = t(p, "roleName")
    if name in SITE.roles:
        raise Fault("The role definition name is already in use.", "0x80131600")
    SITE.roles[name] = {"ID": SITE.new_id(), "Name": name, "Description": t(p, "description"), "Mask": int(t(p, "permissionMask") or 0),
                        "Type": "None", "Hidden": "False", "groups": set(), "users": set()}


def update_role(p):
    r = SITE.role(t(p, "oldRoleName"))
    del SITE.roles[r["Name"]]
    r.update(Name=t(p, "roleName"), Description=t(p, "description"), Mask=int(t(p, "permissionMask") or 0))
    SITE.roles[r["Name"]] = r


def remove_user(p):
    login = SITE.user(t(p, "userLoginName"))["LoginName"]
    del SITE.users[login]
    for g in SITE.groups.values():
        g["users"].discard(login)
    for r in SITE.roles.values():
        r["users"].discard(login)


def role_collection(members):
    return roles_xml([n for n, r in SITE.roles.items() if members(r)])


def permissions(p):
    name, kind = t(p, "objectName"), t(p, "objectType")
    if kind.lower() == "list":
        SITE.find_list(name)
    elif kind.lower() != "web":
        raise Fault("Invalid object type \"%s\"." % kind, "0x80070057")
    out = []
    for (member, key), mask in sorted(SITE.masks().items(), key=lambda m: m[0]):
        if member == "g":
            g = SITE.groups.get(key)
            if g:
                out.append({"MemberID": g["ID"], "Mask": mask, "MemberIsUser": "False", "MemberGlobal": "True", "GroupName": g["Name"]})
        elif key in SITE.users:
            out.append({"MemberID": SITE.users[key]["ID"], "Mask": mask, "MemberIsUser": "True", "MemberGlobal": "False", "UserLogin": key})
    return wrap("GetPermissionCollection", "<Permissions>%s</Permissions>" % "".join("<Permission%s />" % attrs(a) for a in out))


def add_attachment(p, ctx):
    lst = SITE.find_list(t(p, "listName"))
    item = lst["items"].get(t(p, "listItemID"))
    if item is None:
        raise Fault("Item does not exist. It may have been deleted by another user.", "0x81020016")
    name = t(p, "fileName")
    files = lst["attachments"].setdefault(item["ID"], {})
    if name in files:
        raise Fault("The specified name is already in use.", "0x81020067")
    files[name] = base64.b64decode(t(p, "attachment"))
    item["Attachments"] = "1"
    return escape(ctx["base"] + "%s/Attachments/%s/%s" % (lst["url"], item["ID"], name))


def attachment_urls(p, ctx):
    lst = SITE.find_list(t(p, "listName"))
    files = lst["attachments"].get(t(p, "listItemID"), {})
    return "<Attachments>%s</Attachments>" % "".join(
        "<Attachment>%s</Attachment>" % escape(ctx["base"] + "%s/Attachments/%s/%s" % (lst["url"], t(p, "listItemID"), n)) for n in files)


def delete_attachment(p):
    lst = SITE.find_list(t(p, "listName"))
    files = lst["attachments"].get(t(p, "listItemID"), {})
    name = urllib.parse.unquote(t(p, "url").rsplit("/", 1)[-1])
    if name not in files:
        raise Fault("The attachment does not exist.", "0x81020016")
    del files[name]
    if not files:
        lst["items"][t(p, "listItemID")]["Attachments"] = "0"


def field_versions(p):
    lst = SITE.find_list(t(p, "strlistID"))
    versions = lst["versions"].get(t(p, "strlistItemID"))
    if versions is None:
        raise Fault("Item does not exist. It may have been deleted by another user.", "0x81020016")
    name = t(p, "strFieldName")
    return "<Versions>%s</Versions>" % "".join(
        "<Version%s />" % attrs({name: v.get(name, ""), "Modified": v["Modified"], "Editor": v["Editor"]}) for v in reversed(versions))


def list_items(p):
    lst = SITE.find_list(t(p, "listName"))
    view_name = t(p, "viewName")
    vf, query = x(p, "viewFields"), x(p, "query")
    if view_name:
        view = next((v for v in lst["views"] if v["Name"].upper() == view_name.upper() or v["DisplayName"] == view_name), None)
        if view is None:
            raise Fault("The view does not exist.", "0x82000005")
        if vf is None and view["fields"]:
            vf = ET.fromstring("<ViewFields>%s</ViewFields>" % "".join("<FieldRef Name=%s/>" % quoteattr(f) for f in view["fields"]))
        if query is None and view["query"]:
            query = ET.fromstring("<Query>%s</Query>" % view["query"])
    return select_items(lst, query, vf, t(p, "rowLimit") or (view["rows"] if view_name else ""), x(p, "queryOptions"))


def update_list(p):
    lst = SITE.find_list(t(p, "listName"))
    props = x(p, "listProperties")
    if props is not None:
        for k, v in props.attrib.items():
            if k in ("Title", "Description", "Hidden"):
                lst[k] = v
            else:
                lst.setdefault("props", {})[k] = v
    results = apply_fields(lst["fields"], x(p, "newFields"), x(p, "updateFields"), x(p, "deleteFields"))
    lst["Modified"] = now()
    return list_xml(lst, True) + "<Results>%s</Results>" % "".join(results)


def list_ctype(p, remove=False):
    return find_ctype(SITE.find_list(t(p, "listName"))["ctypes"], t(p, "contentTypeId"), remove)


def find_ctype(ctypes, cid, remove=False):
    ct = next((c for c in ctypes if c["ID"].upper() == cid.upper()), None)
    if ct is None:
        raise Fault("The content type cannot be found.", "0x81020005")
    if remove:
        ctypes.remove(ct)
    return ct


def create_ctype(p):
    parent = find_ctype(SITE.ctypes, t(p, "parentType"))
    if any(c["Name"] == t(p, "displayName") for c in SITE.ctypes):
        raise Fault("A duplicate content type name \"%s\" was found." % t(p, "displayName"), "0x81020044")
    ct = {"ID": parent["ID"] + "00" + uuid.uuid4().hex.upper(), "Name": t(p, "displayName"), "Group": "Custom Content Types",
          "Description": "", "Version": "0", "Fields": list(parent["Fields"])}
    apply_fields(ct["Fields"], x(p, "newFields"), None, None)
    SITE.ctypes.append(ct)
    return escape(ct["ID"])


def apply_ctype(p):
    lst = SITE.find_list(t(p, "listName"))
    ct = find_ctype(SITE.ctypes, t(p, "contentTypeId"))
    lst["ctypes"].append(dict(ct, ID=ct["ID"] + "00" + uuid.uuid4().hex.upper(), Fields=list(ct["Fields"])))
    for f in ct["Fields"]:
        if not any(g["Name"] == f["Name"] for g in lst["fields"]):
            lst["fields"].append(dict(f))
    return "<Success />"


def update_ctype(p):
    ct = list_ctype(p) if "listName" in p else find_ctype(SITE.ctypes, t(p, "contentTypeId"))
    props = x(p, "contentTypeProperties")
    for k, v in ({} if props is None else props.attrib).items():
        ct[k] = v
    ct["Version"] = str(int(ct["Version"]) + 1)
    return "<Results>%s</Results>" % "".join(apply_fields(ct["Fields"], x(p, "newFields"), x(p, "updateFields"), x(p, "deleteFields")))


def add_list_op(p):
    template = int(t(p, "templateID") or 100)
    if not any(tp[2] == template for tp in TEMPLATES):
        raise Fault("Cannot complete this action.\n\nPlease try again.", "0x81020026")
    return list_xml(SITE.add_list(t(p, "listName"), t(p, "description"), template))


def delete_list(p):
    del SITE.lists[SITE.find_list(t(p, "listName"))["ID"]]


def find_view(p):
    lst = SITE.find_list(t(p, "listName"))
    name = t(p, "viewName")
    for v in lst["views"]:
        if not name and v["DefaultView"] == "TRUE" or name and name.upper() in (v["Name"].upper(), v["DisplayName"].upper()):
            return lst, v
    raise Fault("The specified view is invalid.", "0x82000005")


def view_inner(v):
    return view_xml(v).replace("</View>", "<ViewData /><CalendarViewStyles></CalendarViewStyles></View>")


def view_fields_of(el):
    return [r.get("Name") for r in el.iter() if local(r.tag) == "FieldRef"] if el is not None else None


def plain(el):
    """The element as XML text without namespaces (CAML fragments are stored as written)."""
    inner = escape(el.text or "") + "".join(plain(c) + escape(c.tail or "") for c in el)
    return "<%s%s>%s</%s>" % (local(el.tag), attrs(el.attrib), inner, local(el.tag))


def query_text(el):
    q = list(el) if el is not None else []
    return "".join(plain(c) for c in (list(q[0]) if q and local(q[0].tag) == "Query" else q))


def row_limit(el):
    return int((el.text or "100").strip()) if el is not None else 100


def add_view_op(p):
    lst = SITE.find_list(t(p, "listName"))
    if any(v["DisplayName"] == t(p, "viewName") for v in lst["views"]):
        raise Fault("A view with this name already exists.", "0x82000005")
    v = add_view(lst, t(p, "viewName"), view_fields_of(p.get("viewFields")) or [], query_text(p.get("query")),
                 row_limit(x(p, "rowLimit")), t(p, "type") or "HTML", truth(t(p, "makeViewDefault")))
    return view_xml(v)


def update_view_op(p):
    lst, v = find_view(p)
    props = p.get("View") if p.get("View") is not None else x(p, "viewProperties")
    for k, val in ({} if props is None else props.attrib).items():
        if k == "DefaultView" and truth(val):
            for o in lst["views"]:
                o["DefaultView"] = "FALSE"
        if k in ("DisplayName", "Type", "DefaultView", "Url"):
            v[k] = val.upper() if k in ("Type", "DefaultView") else val
    if view_fields_of(p.get("viewFields")):
        v["fields"] = view_fields_of(p.get("viewFields"))
    if p.get("query") is not None and len(p.get("query")):
        v["query"] = query_text(p.get("query"))
    if x(p, "rowLimit") is not None:
        v["rows"] = row_limit(x(p, "rowLimit"))
    return view_xml(v)


def delete_view_op(p):
    lst, v = find_view(p)
    if v["DefaultView"] == "TRUE":
        raise Fault("The default view of a list cannot be deleted.", "0x82000005")
    lst["views"].remove(v)


def create_site(p):
    url = t(p, "Url").rstrip("/")
    if url in SITE.webs:
        raise Fault("The Web site address \"%s\" is already in use." % url, "0x800700b7")
    SITE.webs[url] = {"Title": t(p, "Title"), "Url": url, "Description": t(p, "Description"), "Template": t(p, "WebTemplate")}
    SITE.add_user(t(p, "OwnerLogin"), t(p, "OwnerName"), t(p, "OwnerEmail"), "")
    return escape(url)


def delete_site(p):
    if SITE.webs.pop(t(p, "Url").rstrip("/"), None) is None:
        raise Fault("There is no Web named \"%s\"." % t(p, "Url"), "0x80070002")


def check_file(p, out):
    lst, path = SITE.library_of(urllib.parse.urlparse(t(p, "pageUrl")).path)
    item = doc_item(lst, path)
    if out:
        if item["CheckoutUser"]:
            raise Fault("The file is checked out for editing by %s." % item["CheckoutUser"].split(";#")[-1], "0x80131600")
        item["CheckoutUser"] = "1;#" + ACCOUNT[0]
    else:
        if not item["CheckoutUser"]:
            raise Fault("The file is not checked out.", "0x80131600")
        item["CheckoutUser"] = ""
        item["_comment"] = t(p, "comment")
    return "true"


def document_versions(p, ctx):
    lst, path = SITE.library_of(t(p, "fileName"))
    item = doc_item(lst, path)
    rows = ["<list id=%s />" % quoteattr(lst["ID"]), '<versioning enabled="1" />', "<settings url=%s />" % quoteattr(ctx["base"] + lst["url"] + "/Forms/DocumentLibraryForm.aspx")]
    docs = item["_versions"]
    for n, v in enumerate(reversed(docs)):
        number = len(docs) - n
        url = ctx["base"] + ("%s/%s" % (lst["url"], path) if n == 0 else "_vti_history/%d/%s/%s" % (512 * number, lst["url"], path))
        rows.append("<result%s />" % attrs({"version": ("@" if n == 0 else "") + "%d.0" % number, "url": url, "created": v["created"],
                                            "createdBy": v["by"], "size": len(v["data"]), "comments": v["comment"]}))
    return "<results>%s</results>" % "".join(rows)


USERGROUP = {
    "AddGroup": add_group, "UpdateGroupInfo": update_group, "RemoveGroup": remove_group,
    "AddRoleDef": add_role, "UpdateRoleDefInfo": update_role,
    "RemoveRole": lambda p: SITE.roles.pop(SITE.role(t(p, "roleName"))["Name"]) and None,
    "AddGroupToRole": lambda p: SITE.role(t(p, "roleName"))["groups"].add(SITE.group(t(p, "groupName"))["Name"]),
    "RemoveGroupFromRole": lambda p: SITE.role(t(p, "roleName"))["groups"].discard(SITE.group(t(p, "groupName"))["Name"]),
    "AddUserCollectionToGroup": lambda p: SITE.group(t(p, "groupName"))["users"].update(users_info(p)),
    "AddUserCollectionToRole": lambda p: SITE.role(t(p, "roleName"))["users"].update(users_info(p)),
    "RemoveUserFromGroup": lambda p: SITE.group(t(p, "groupName"))["users"].discard(SITE.user(t(p, "userLoginName"))["LoginName"]),
    "RemoveUserFromRole": lambda p: SITE.role(t(p, "roleName"))["users"].discard(SITE.user(t(p, "userLoginName"))["LoginName"]),
    "RemoveUserFromSite": remove_user, "RemoveUserFromWeb": remove_user,
    "UpdateUserInfo": lambda p: SITE.user(t(p, "userLoginName")).update(Name=t(p, "userName"), Email=t(p, "userEmail"), Notes=t(p, "userNotes")),
    "GetGroupCollectionFromSite": lambda p: wrap("GetGroupCollectionFromSite", groups_xml(SITE.groups)),
    "GetGroupCollectionFromWeb": lambda p: wrap("GetGroupCollectionFromWeb", groups_xml(SITE.groups)),
    "GetGroupCollectionFromUser": lambda p: wrap("GetGroupCollectionFromUser", groups_xml(
        [n for n, g in SITE.groups.items() if SITE.user(t(p, "userLoginName"))["LoginName"] in g["users"]])),
    "GetUserCollectionFromSite": lambda p: wrap("GetUserCollectionFromSite", users_xml(SITE.users)),
    "GetUserCollectionFromWeb": lambda p: wrap("GetUserCollectionFromWeb", users_xml(SITE.users)),
    "GetUserCollectionFromGroup": lambda p: wrap("GetUserCollectionFromGroup", users_xml(SITE.group(t(p, "groupName"))["users"])),
    "GetUserCollectionFromRole": lambda p: wrap("GetUserCollectionFromRole", users_xml(SITE.role(t(p, "roleName"))["users"])),
    "GetRolesAndPermissionsForSite": lambda p: roles_xml(list(SITE.roles)),
    "GetRoleCollectionFromUser": lambda p: wrap("GetRoleCollectionFromUser", role_collection(
        lambda r: SITE.user(t(p, "userLoginName"))["LoginName"] in r["users"])),
    "GetRoleCollectionFromGroup": lambda p: wrap("GetRoleCollectionFromGroup", role_collection(
        lambda r: SITE.group(t(p, "groupName"))["Name"] in r["groups"])),
}
LISTS = {
    "GetListCollection": lambda p: "<Lists>%s</Lists>" % "".join(list_xml(l) for l in SITE.lists.values()),
    "GetList": lambda p: list_xml(SITE.find_list(t(p, "listName")), True),
    "AddList": add_list_op, "DeleteList": delete_list, "UpdateList": update_list,
    "GetListItems": list_items,
    "UpdateListItems": lambda p, ctx: update_batch(SITE.find_list(t(p, "listName")), x(p, "updates"), ctx["user"]),
    "AddAttachment": add_attachment, "GetAttachmentCollection": attachment_urls, "DeleteAttachment": delete_attachment,
    "GetVersionCollection": field_versions,
    "ApplyContentTypeToList": apply_ctype,
    "DeleteContentType": lambda p: list_ctype(p, True) and "<Success />",
    "GetListContentType": lambda p: ctype_xml(list_ctype(p)),
    "GetListContentTypes": lambda p: "<ContentTypes>%s</ContentTypes>" % "".join(ctype_xml(c, False) for c in SITE.find_list(t(p, "listName"))["ctypes"]),
    "UpdateContentType": update_ctype,
    "CheckOutFile": lambda p: check_file(p, True), "CheckInFile": lambda p: check_file(p, False),
}
WEBS = {
    "CreateContentType": create_ctype,
    "DeleteContentType": lambda p: find_ctype(SITE.ctypes, t(p, "contentTypeId"), True) and "<Success />",
    "GetContentType": lambda p: ctype_xml(find_ctype(SITE.ctypes, t(p, "contentTypeId"))),
    "GetContentTypes": lambda p: "<ContentTypes>%s</ContentTypes>" % "".join(ctype_xml(c, False) for c in SITE.ctypes),
    "UpdateContentType": update_ctype,
    "GetColumns": lambda p: "<Fields>%s</Fields>" % "".join(field_xml(f) for f in SITE.columns),
    "UpdateColumns": lambda p: "<Results>%s</Results>" % "".join(apply_fields(SITE.columns, x(p, "newFields"), x(p, "updateFields"), x(p, "deleteFields"))),
    "GetWebCollection": lambda p, ctx: "<Webs>%s</Webs>" % "".join(
        "<Web%s />" % attrs({"Title": w["Title"], "Url": ctx["base"] + w["Url"].lstrip("/")}) for w in SITE.webs.values()),
    "GetListTemplates": lambda p: "<ListTemplates>%s</ListTemplates>" % "".join(
        "<ListTemplate%s />" % attrs({"Name": n, "DisplayName": d, "Type": ty, "BaseType": b, "Description": d}) for n, d, ty, b in TEMPLATES),
}
SERVICES = {
    "/_vti_bin/usergroup.asmx": USERGROUP,
    "/_vti_bin/permissions.asmx": {"GetPermissionCollection": permissions},
    "/_vti_bin/lists.asmx": LISTS,
    "/_vti_bin/views.asmx": {"AddView": add_view_op, "UpdateView": update_view_op, "DeleteView": delete_view_op,
                             "GetView": lambda p: view_inner(find_view(p)[1]),
                             "GetViewCollection": lambda p: "<Views>%s</Views>" % "".join(view_xml(v, False) for v in SITE.find_list(t(p, "listName"))["views"])},
    "/_vti_bin/webs.asmx": WEBS,
    "/_vti_bin/versions.asmx": {"GetVersions": document_versions},
    "/_vti_adm/admin.asmx": {"CreateSite": create_site, "DeleteSite": delete_site},
}


# ---------------------------------------------------------------- document libraries (FrontPage RPC)
def doc_item(lst, path, missing_ok=False):
    ref = lst["url"] + "/" + path.strip("/")
    for item in lst["items"].values():
        if item.get("FileRef", "").split(";#")[-1] == ref:
            return item
    if missing_ok:
        return None
    raise Fault("There is no file with URL '%s' in this Web." % ref, "589826")


def put_doc(lst, path, data, comment, user, folder=False):
    item = doc_item(lst, path, True)
    if item is not None and not folder:
        if item["CheckoutUser"] and item["CheckoutUser"].split(";#")[-1] != user:
            raise Fault("The file \"%s/%s\" is checked out for editing by %s." % (lst["url"], path, item["CheckoutUser"].split(";#")[-1]), "589838")
        item["owshiddenversion"] = str(int(item["owshiddenversion"]) + 1)
    elif item is None:
        directory = (lst["url"] + "/" + path).rsplit("/", 1)[0]
        if directory != lst["url"] and doc_item(lst, directory[len(lst["url"]) + 1:], True) is None:
            raise Fault("The folder '%s' does not exist." % directory, "589826")
        name = path.rsplit("/", 1)[-1]
        item = new_item(lst, {"Title": name.rsplit(".", 1)[0], "FileLeafRef": name, "LinkFilename": name, "CheckoutUser": "", "_versions": []}, user)
        iid = item["ID"]
        item.update(FileRef="%s;#%s/%s" % (iid, lst["url"], path), FileDirRef="%s;#%s" % (iid, directory),
                    FSObjType="%s;#%d" % (iid, 1 if folder else 0), Created_x0020_Date="%s;#%s" % (iid, item["Created"]))
    item["Last_x0020_Modified"] = "%s;#%s" % (item["ID"], now())
    item["Modified"] = now()
    item["Editor"] = "1;#" + user
    if not folder:
        item["_versions"].append({"data": data, "created": now(), "by": user, "comment": comment})
    return item


def rpc_values(body):
    line, _, rest = body.partition(b"\n")
    values = {}
    for part in line.decode("utf-8").split("&"):
        k, _, v = part.partition("=")
        values[k] = urllib.parse.unquote_plus(v)
    return values, rest


def unescape_brackets(s):
    return re.sub(r"\\([\[\]])", r"\1", s)


def meta(item):
    return ("<li>document_name=%s\n<li>meta_info=\n<ul>\n<li>vti_timecreated\n<li>TR|%s\n<li>vti_timelastmodified\n<li>TR|%s\n"
            "<li>vti_filesize\n<li>IR|%d\n<li>vti_sourcecontrolcheckedoutby\n<li>SR|%s\n</ul>\n"
            % (html.escape(item["FileRef"].split(";#")[-1]), item["Created"], item["Modified"],
               len(item["_versions"][-1]["data"]) if item.get("_versions") else 0, html.escape(item["CheckoutUser"].split(";#")[-1])))


def rpc(body, user):
    values, content = rpc_values(body)
    method = values.get("method", "")
    name = method.split(":")[0].strip()
    try:
        if name == "put document":
            m = re.match(r"\[document_name=(.*?);meta_info=\[.*\]\]$", values.get("document", ""), re.S)
            lst, path = SITE.library_of(unescape_brackets(m.group(1)))
            item = put_doc(lst, path, content, values.get("comment", ""), user)
            text = "<p>message=successfully put document '%s'\n<p>document=\n<ul>\n%s</ul>\n" % (html.escape(path), meta(item))
        elif name == "create url-directories":
            for url in re.findall(r"\[url=(.*?);meta_info=", values.get("urldirs", "")):
                lst, path = SITE.library_of(unescape_brackets(url))
                if doc_item(lst, path, True) is None:
                    put_doc(lst, path, b"", "", user, folder=True)
            text = "<p>message=successfully created directories\n"
        elif name in ("checkout document", "checkin document", "uncheckout document"):
            lst, path = SITE.library_of(unescape_brackets(values.get("document_name", "")))
            item = doc_item(lst, path)
            owner = item["CheckoutUser"].split(";#")[-1]
            if name == "checkout document":
                if owner and owner != user:
                    raise Fault("The file \"%s\" is checked out for editing by %s." % (path, owner), "589838")
                item["CheckoutUser"] = "1;#" + user
            else:
                if not owner:
                    raise Fault("The file \"%s\" is not checked out." % path, "589839")
                if name == "checkin document":
                    item["_versions"].append(dict(item["_versions"][-1], created=now(), by=user, comment=values.get("comment", "")))
                    item["owshiddenversion"] = str(int(item["owshiddenversion"]) + 1)
                item["CheckoutUser"] = ""
            text = "<p>document=\n<ul>\n%s</ul>\n" % meta(item)
        elif name == "remove documents":
            removed = []
            for url in re.findall(r"\[(.*)\]", values.get("url_list", "")):
                lst, path = SITE.library_of(unescape_brackets(url))
                item = doc_item(lst, path)
                prefix = item["FileRef"].split(";#")[-1] + "/"
                for other in list(lst["items"].values()):
                    if other is item or other.get("FileRef", "").split(";#")[-1].startswith(prefix):
                        del lst["items"][other["ID"]]
                removed.append(path)
            text = "<p>removed_docs=\n<ul>\n%s</ul>\n" % "".join("<li>document_name=%s\n" % html.escape(r) for r in removed)
        elif name == "move document":
            src_list, src = SITE.library_of(unescape_brackets(values.get("oldUrl", "")))
            dst_list, dst = SITE.library_of(unescape_brackets(values.get("newUrl", "")))
            item = doc_item(src_list, src)
            if doc_item(dst_list, dst, True) is not None:
                raise Fault("A file with the name \"%s\" already exists." % dst, "589830")
            copy = put_doc(dst_list, dst, item["_versions"][-1]["data"], "", user)
            if values.get("docopy", "false") != "true":
                del src_list["items"][item["ID"]]
            text = "<p>message=successfully renamed URL '%s' as '%s'\n<p>document_list=\n<ul>\n%s</ul>\n" % (
                html.escape(src), html.escape(dst), meta(copy))
        elif name == "getDocsMetaInfo":
            docs = []
            for url in re.findall(r"\[(.*)\]", values.get("url_list", "")):
                lst, path = SITE.library_of(unescape_brackets(url))
                docs.append(meta(doc_item(lst, path)))
            text = "<p>document_list=\n<ul>\n%s</ul>\n<p>urldirs=\n<ul>\n</ul>\n" % "".join("<ul>\n%s</ul>\n" % d for d in docs)
        elif name == "get document":
            lst, path = SITE.library_of(unescape_brackets(values.get("document_name", "")))
            item = doc_item(lst, path)
            head = "<p>method=%s\n<p>message=successfully retrieved document '%s'\n<p>document=\n<ul>\n%s</ul>\n" % (
                html.escape(method), html.escape(path), meta(item))
            return ("<html><head><title>vermeer RPC packet</title></head>\n<body>\n%s</body>\n</html>\n" % head).encode() + item["_versions"][-1]["data"]
        else:
            raise Fault("The method \"%s\" is not recognized." % name, "131074")
    except Fault as f:
        text = ("<p>status=\n<ul>\n<li>status=%s\n<li>osstatus=0\n<li>msg=%s\n<li>osmsg=\n</ul>\n"
                % (f.code if f.code.isdigit() else "589826", html.escape(str(f).splitlines()[0])))
    return ("<html><head><title>vermeer RPC packet</title></head>\n<body>\n<p>method=%s\n%s</body>\n</html>\n"
            % (html.escape(method), text)).encode()


def download(path):
    """Content of a document (or an older version under _vti_history/<n>/) or of an attachment."""
    path = urllib.parse.unquote(path).strip("/")
    m = re.match(r"(.+)/Attachments/(\d+)/([^/]+)$", path)
    if m:
        for l in SITE.lists.values():
            if l["url"] == m.group(1) and m.group(3) in l["attachments"].get(m.group(2), {}):
                return l["attachments"][m.group(2)][m.group(3)]
        return None
    version = None
    m = re.match(r"_vti_history/(\d+)/(.+)$", path)
    if m:
        version, path = int(m.group(1)) // 512, m.group(2)
    try:
        lst, inner = SITE.library_of(path)
        item = doc_item(lst, inner)
    except Fault:
        return None
    versions = item.get("_versions") or []
    if not versions or version is not None and not 0 < version <= len(versions):
        return None
    return versions[(version or len(versions)) - 1]["data"]


# ---------------------------------------------------------------- HTTP
def envelope(ns_env, body):
    return ('<?xml version="1.0" encoding="utf-8"?><soap:Envelope xmlns:soap="%s" xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance" '
            'xmlns:xsd="http://www.w3.org/2001/XMLSchema"><soap:Body>%s</soap:Body></soap:Envelope>' % (ns_env, body))


def soap(path, body, ctx):
    root = ET.fromstring(body)
    ns_env = root.tag[1:].split("}")[0]
    call = list(next(c for c in root if local(c.tag) == "Body"))[0]
    method, ns = local(call.tag), call.tag[1:].split("}")[0] if call.tag.startswith("{") else SP
    p = {local(c.tag): c for c in call}
    if path == "/_vti_bin/authentication.asmx" and method == "Login":
        ok = (t(p, "username"), t(p, "password")) == ACCOUNT
        cookie = None
        if ok:
            cookie = uuid.uuid4().hex
            SESSIONS.add(cookie)
        inner = "<CookieName>FedAuth</CookieName><ErrorCode>%s</ErrorCode><TimeoutSeconds>1800</TimeoutSeconds>" % ("NoError" if ok else "PasswordNotMatch")
        return 200, envelope(ns_env, '<LoginResponse xmlns="%s"><LoginResult>%s</LoginResult></LoginResponse>' % (ns, inner)), cookie
    if ctx["user"] is None:
        return 401, "", None
    handler = SERVICES.get(path, {}).get(method)
    try:
        if handler is None:
            raise Fault("Server did not recognize the value of HTTP Header SOAPAction: %s." % method, "0x80070057")
        with LOCK:
            inner = handler(p, ctx) if handler.__code__.co_argcount == 2 else handler(p)
        result = "" if inner is None or inner is True else inner
        return 200, envelope(ns_env, '<%sResponse xmlns="%s"><%sResult>%s</%sResult></%sResponse>' % (method, ns, method, result, method, method)), None
    except Fault as f:
        code = "soap:Server" if ns_env.endswith("envelope/") else "<soap:Code><soap:Value>soap:Receiver</soap:Value></soap:Code>"
        text = "Exception of type 'Microsoft.SharePoint.SoapServer.SoapServerException' was thrown."
        detail = '<errorstring xmlns="%s">%s</errorstring><errorcode xmlns="%s">%s</errorcode>' % (SP, escape(str(f)), SP, f.code)
        if ns_env.endswith("envelope/"):
            fault = "<faultcode>%s</faultcode><faultstring>%s</faultstring><detail>%s</detail>" % (code, text, detail)
        else:
            fault = '%s<soap:Reason><soap:Text xml:lang="en">%s</soap:Text></soap:Reason><soap:Detail>%s</soap:Detail>' % (code, text, detail)
        return 500, envelope(ns_env, "<soap:Fault>%s</soap:Fault>" % fault), None


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def user(self):
        auth = self.headers.get("Authorization", "")
        if auth.startswith("Basic "):
            login, _, password = base64.b64decode(auth[6:]).decode("utf-8").partition(":")
            if (login.split("\\")[-1], password) == ACCOUNT:
                return ACCOUNT[0]
        cookie = re.search(r"FedAuth=([0-9a-f]+)", self.headers.get("Cookie", ""))
        return ACCOUNT[0] if cookie and cookie.group(1) in SESSIONS else None

    def reply(self, status, body, ctype="text/xml; charset=utf-8", headers=()):
        data = body if isinstance(body, bytes) else body.encode("utf-8")
        self.send_response(status)
        if status == 401:
            self.send_header("WWW-Authenticate", 'Basic realm="SharePoint"')
        for k, v in headers:
            self.send_header(k, v)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        if self.command != "HEAD":
            self.wfile.write(data)

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        path = urllib.parse.urlparse(self.path).path.lower()
        user = self.user()
        if path == "/sts":
            return self.reply(*sts(body, self.headers.get("Content-Type", "")))
        if path == "/_vti_bin/_vti_aut/author.dll":
            if user is None:
                return self.reply(401, "401 UNAUTHORIZED", "text/plain")
            with LOCK:
                return self.reply(200, rpc(body, user), "application/x-vermeer-rpc")
        ctx = {"base": "http://%s/" % self.headers.get("Host", "127.0.0.1"), "user": user}
        try:
            status, text, cookie = soap(path, body, ctx)
            if status == 401:
                return self.reply(401, "401 UNAUTHORIZED", "text/plain")
        except (ET.ParseError, StopIteration, IndexError) as e:
            self.log_error("unreadable request %s: %r", e, body[:2000])
            return self.reply(400, "Bad Request", "text/plain")
        ctype = "text/xml; charset=utf-8" if b"schemas.xmlsoap.org/soap/envelope" in body else "application/soap+xml; charset=utf-8"
        self.reply(status, text, ctype, [("Set-Cookie", "FedAuth=%s; path=/" % cookie)] if cookie else [])

    def do_GET(self):
        if self.user() is None:
            return self.reply(401, "401 UNAUTHORIZED", "text/plain")
        with LOCK:
            data = download(urllib.parse.urlparse(self.path).path)
        if data is None:
            return self.reply(404, "Not Found", "text/plain")
        m = re.match(r"bytes=(\d+)-$", self.headers.get("Range", ""))
        if m and int(m.group(1)) <= len(data):
            start = int(m.group(1))
            return self.reply(206, data[start:], "application/octet-stream",
                              [("Content-Range", "bytes %d-%d/%d" % (start, len(data) - 1, len(data)))])
        self.reply(200, data, "application/octet-stream")

    do_HEAD = do_GET

    def log_request(self, code="-", size="-"):
        pass


STS_ISSUER = "urn:stand-in:sts"
CLAIMS = "http://schemas.xmlsoap.org/ws/2005/05/identity/claims"


def sts(body, ctype):
    """WS-Trust Issue: the request's signed SAML assertion names the user, the answer is a new
    (unsigned) SAML assertion for that user and the request's AppliesTo."""
    root = ET.fromstring(body)
    ns_env = root.tag[1:].split("}")[0]
    els = {local(e.tag): e for e in root.iter()}
    rst = els.get("RequestSecurityToken")
    given = els.get("Assertion")
    user = t(els, "NameID", t(els, "NameIdentifier"))
    if rst is None or given is None or "X509Certificate" not in els or user not in SITE.users:
        reason = "Authentication Failure"
        fault = ('<soap:Fault><soap:Code><soap:Value>soap:Sender</soap:Value><soap:Subcode><soap:Value xmlns:t="%s">t:FailedAuthentication</soap:Value>'
                 '</soap:Subcode></soap:Code><soap:Reason><soap:Text xml:lang="en">%s</soap:Text></soap:Reason></soap:Fault>' % (rst.tag[1:].split("}")[0] if rst is not None else "", reason))
        return 500, envelope(ns_env, fault), "application/soap+xml; charset=utf-8"
    trust = rst.tag[1:].split("}")[0]
    applies_to = t(els, "Address")
    token_type = t(els, "TokenType", "urn:oasis:names:tc:SAML:2.0:assertion")
    start = datetime.datetime.utcnow()
    created, expires = start.strftime("%Y-%m-%dT%H:%M:%SZ"), (start + datetime.timedelta(hours=8)).strftime("%Y-%m-%dT%H:%M:%SZ")
    aid = "_" + uuid.uuid4().hex
    if "SAML:1.0" in token_type:
        assertion = ('<saml:Assertion xmlns:saml="urn:oasis:names:tc:SAML:1.0:assertion" MajorVersion="1" MinorVersion="1" AssertionID="%s" Issuer="%s" IssueInstant="%s">'
                     '<saml:Conditions NotBefore="%s" NotOnOrAfter="%s"><saml:AudienceRestrictionCondition><saml:Audience>%s</saml:Audience></saml:AudienceRestrictionCondition></saml:Conditions>'
                     '<saml:AttributeStatement><saml:Subject><saml:NameIdentifier>%s</saml:NameIdentifier></saml:Subject>'
                     '<saml:Attribute AttributeName="name" AttributeNamespace="%s"><saml:AttributeValue>%s</saml:AttributeValue></saml:Attribute></saml:AttributeStatement></saml:Assertion>'
                     % (aid, STS_ISSUER, created, created, expires, escape(applies_to), escape(user), CLAIMS, escape(user)))
    else:
        assertion = ('<saml:Assertion xmlns:saml="urn:oasis:names:tc:SAML:2.0:assertion" ID="%s" Version="2.0" IssueInstant="%s"><saml:Issuer>%s</saml:Issuer>'
                     '<saml:Subject><saml:NameID>%s</saml:NameID></saml:Subject><saml:Conditions NotBefore="%s" NotOnOrAfter="%s"><saml:AudienceRestriction><saml:Audience>%s</saml:Audience>'
                     '</saml:AudienceRestriction></saml:Conditions><saml:AuthnStatement AuthnInstant="%s" SessionIndex="_%s"><saml:AuthnContext><saml:AuthnContextClassRef>'
                     'urn:oasis:names:tc:SAML:2.0:ac:classes:X509</saml:AuthnContextClassRef></saml:AuthnContext></saml:AuthnStatement><saml:AttributeStatement>'
                     '<saml:Attribute Name="%s/name" NameFormat="urn:oasis:names:tc:SAML:2.0:attrname-format:uri"><saml:AttributeValue>%s</saml:AttributeValue></saml:Attribute>'
                     '</saml:AttributeStatement></saml:Assertion>' % (aid, created, STS_ISSUER, escape(user), created, expires, escape(applies_to), created, uuid.uuid4().hex, CLAIMS, escape(user)))
    rstr = ('<t:RequestSecurityTokenResponse Context="%s"><t:Lifetime><u:Created>%s</u:Created><u:Expires>%s</u:Expires></t:Lifetime>'
            '<wsp:AppliesTo xmlns:wsp="http://schemas.xmlsoap.org/ws/2004/09/policy"><a:EndpointReference><a:Address>%s</a:Address></a:EndpointReference></wsp:AppliesTo>'
            '<t:RequestedSecurityToken>%s</t:RequestedSecurityToken><t:TokenType>%s</t:TokenType><t:RequestType>%s/Issue</t:RequestType></t:RequestSecurityTokenResponse>'
            % (uuid.uuid4(), created, expires, escape(applies_to), assertion, escape(token_type), trust))
    if trust.endswith("200512"):
        rstr = "<t:RequestSecurityTokenResponseCollection>%s</t:RequestSecurityTokenResponseCollection>" % rstr
    answer = envelope(ns_env, rstr).replace("<soap:Body>", '<soap:Body xmlns:t="%s" xmlns:a="http://www.w3.org/2005/08/addressing" '
                                             'xmlns:u="http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd">' % trust)
    return 200, answer, "application/soap+xml; charset=utf-8"


if __name__ == "__main__":
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, default=10810)
    parser.add_argument("--account", default="alice:alice-pw")
    args = parser.parse_args()
    ACCOUNT = tuple(args.account.split(":", 1))
    SITE = Site()
    ThreadingHTTPServer(("127.0.0.1", args.port), Handler).serve_forever()
