#!/usr/bin/env python3
# Stand-in for the QI ERP application server: the SOAP endpoint (RPC/encoded, namespace urn:AppServer,
# SOAPAction urn:TELVINIA.AppServer#<Operation>) that the proxy in 013 (AppServerService) calls.
# It listens on 127.0.0.1 only (port: QI_APPSERVER_PORT, default 8093), hands out tickets for the users
# in data/Users.xml, serves catalogue data (goods, groups, prices, params, texts, configuration...) from
# data/<Operation>.xml, and keeps what it is sent (orders, tickets, attachments, logs, registrations)
# under received/ (QI_APPSERVER_RECEIVED), from which it also numbers new records (IC, U).
# The MCL calls of the web forms' client (QISession of stubs/QI) get the forms of data/Forms.xml as <Form>
# XML; an unknown ticket faults with soap:Client.SessionError ("Ticket is invalid.").
# Python 3 standard library only.
import base64, datetime, hashlib, json, os, re, sys, threading, uuid
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

HERE = os.path.dirname(os.path.abspath(__file__))
DATA = os.environ.get("QI_APPSERVER_DATA", os.path.join(HERE, "data"))
RECEIVED = os.environ.get("QI_APPSERVER_RECEIVED", os.path.join(HERE, "received"))
SOAP = "http://schemas.xmlsoap.org/soap/envelope/"
XSI = "http://www.w3.org/2001/XMLSchema-instance"
lock = threading.Lock()
tickets = {}


class Fault(Exception):
	"""A SOAP fault: its faultstring, and faultcode (soap:Client.SessionError: the ticket is unknown or expired)."""
	def __init__(self, msg, code="soap:Server"):
		Exception.__init__(self, msg)
		self.code = code


def now():
	return datetime.datetime.now().strftime("%Y-%m-%d %H:%M:%S")


def local(tag):
	return tag.rsplit("}", 1)[-1]


def xml_out(root):
	return '<?xml version="1.0" encoding="UTF-8"?>' + ET.tostring(root, encoding="unicode")


def parse_in(xml):
	try:
		return ET.fromstring(xml or "")
	except ET.ParseError as e:
		raise Fault("XmlIn is not valid XML: %s" % e)


def next_ic():
	"""New record numbers continue from the last one handed out (received/state.json)."""
	path = os.path.join(RECEIVED, "state.json")
	state = json.load(open(path)) if os.path.exists(path) else {"IC": 100000}
	state["IC"] += 1
	json.dump(state, open(path, "w"))
	return str(state["IC"])


def keep(op, text):
	folder = os.path.join(RECEIVED, op)
	os.makedirs(folder, exist_ok=True)
	name = "%s_%s.xml" % (datetime.datetime.now().strftime("%Y%m%d%H%M%S%f"), uuid.uuid4().hex[:6])
	with open(os.path.join(folder, name), "w", encoding="utf-8") as f:
		f.write(text)


def users():
	"""The users of data/Users.xml, and over them those registered since (received/Users.xml), by login."""
	found = {}
	for path in (os.path.join(DATA, "Users.xml"), os.path.join(RECEIVED, "Users.xml")):
		if os.path.exists(path):
			found.update((u.get("Login"), u) for u in ET.parse(path).getroot())
	return found


def check_user(user, password):
	u = users().get(user)
	if u is None:
		raise Fault("Invalid user name or password: unknown user %s." % user)
	if u.get("Password") != password:
		raise Fault("Invalid user name or password: incorrect password.")


def number(elem):
	"""Gives a record sent without its own IC,U (missing, 0 or U < 1) the next IC with U = 1."""
	if elem is not None and (elem.get("IC") in (None, "", "0") or int(elem.get("U") or 0) < 1) and elem.get("IC") != "-1":
		elem.set("IC", next_ic())
		elem.set("U", "1")


# ---- operations: each takes the SOAP parameters by name and returns the out members by name ----

def catalogue(op, p):
	"""Records of data/<op>.xml; attributes of the request root narrow them (LastUpdate: changed since)."""
	req = parse_in(p.get("XmlIn")) if p.get("XmlIn") else ET.Element(op)
	src = ET.parse(os.path.join(DATA, op + ".xml")).getroot()
	out = ET.Element(op, {"ExtAppID": p.get("ExtAppID") or ""})
	for rec in src:
		if all(rec.get(k) is None or (rec.get(k) >= v if k == "LastUpdate" else rec.get(k) == v)
				for k, v in req.attrib.items() if k != "ExtAppID" and v):
			out.append(rec)
	out.set("RecordCount", str(len(out)))
	return {"XmlOut": xml_out(out)}


def create_order(op, p):
	doc = parse_in(p["XmlIn"])
	out = ET.Element(op)
	for order in doc.iter("Order"):
		res = ET.SubElement(out, "Order", {"InternalID": order.get("InternalID", "")})
		if order.find("OrderItem") is None:
			ET.SubElement(res, "Error").text = "Order %s has no items." % order.get("InternalID", "")
			continue
		ic = next_ic()
		res.attrib.update({"IC": ic, "U": "1", "OrderNumber": "OBJ%s%s" % (datetime.date.today().year, ic),
			"OrderStatus": "1", "CoverStatus": "0"})
		order.attrib.update(res.attrib)
	keep(op, xml_out(doc))
	return {"XmlOut": xml_out(out)}


def create_record(tag):
	"""CreateTicket / CreateTicketDesc / Registration: the sent records come back numbered."""
	def handler(op, p):
		doc = parse_in(p["XmlIn"])
		recs = [e for e in doc.iter() if e.tag in tag]
		if not recs:
			raise Fault("%s: element %s missing in XmlIn." % (op, " or ".join(tag)))
		for e in recs:
			number(e)
			if e.tag.startswith("HelpDesk"):
				e.set("LastUpdate", now())
		keep(op, xml_out(doc))
		return {"XmlOut": xml_out(doc)}
	return handler


def md5(data):
	return hashlib.md5(data).hexdigest()


def create_attachment(op, p):
	"""Attachment upload in parts: each part is checked against MD5HashPart and appended; the last one
	against MD5HashFull, then the attachment gets its IC,U (ResponseStatus 0 ok, 1 bad data, 2 resend)."""
	doc = parse_in(p["XmlIn"])
	att = doc.find("HelpDeskAttachment")
	res = ET.Element(op)
	out = ET.SubElement(res, "HelpDeskAttachment", {"InternalID": att.get("InternalID", ""), "ResponseStatus": "0"})
	folder = os.path.join(RECEIVED, "Attachments")
	os.makedirs(folder, exist_ok=True)
	part_file = os.path.join(folder, "part_%s" % re.sub(r"\W", "_", att.get("InternalID", "")))
	data = base64.b64decode(p.get("Data") or "")

	def fail(status, msg):
		out.set("ResponseStatus", status)
		ET.SubElement(out, "Error").text = msg
		return {"XmlOut": xml_out(res)}

	if att.get("NoData") != "1":
		sent = int(att.get("BytesSent") or 0)
		have = os.path.getsize(part_file) if os.path.exists(part_file) else 0
		if sent != have:
			return fail("2", "Upload of %s expected at byte %d, %d received so far." % (att.get("FileName"), sent, have))
		if md5(data).lower() != (att.get("MD5HashPart") or "").lower():
			return fail("1", "MD5 of the part does not match MD5HashPart.")
		with open(part_file, "r+b" if sent else "wb") as f:
			f.seek(sent)
			f.write(data)
			f.truncate()
		if att.get("IsLastPart") != "1":
			return {"XmlOut": xml_out(res)}
		full = open(part_file, "rb").read()
		if md5(full).lower() != (att.get("MD5HashFull") or "").lower():
			os.remove(part_file)
			return fail("1", "MD5 of the file does not match MD5HashFull.")
	number(att)
	name = os.path.basename(att.get("FileName") or "attachment")
	if os.path.exists(part_file):
		os.replace(part_file, os.path.join(folder, "%s_%s_%s" % (att.get("IC"), att.get("U"), name)))
	out.attrib.update({"IC": att.get("IC"), "U": att.get("U"), "Name": att.get("Name") or name, "FileName": name})
	keep(op, xml_out(doc))
	return {"XmlOut": xml_out(res)}


def find_attachment(ic, u):
	for folder in (os.path.join(RECEIVED, "Attachments"), os.path.join(DATA, "Attachments")):
		if os.path.isdir(folder):
			for name in sorted(os.listdir(folder)):
				if name.startswith("%s_%s_" % (ic, u)):
					return os.path.join(folder, name)
	return None


def download_attachments(op, p):
	"""Serves part StartPosition..+Length of the attachment IC,U (uploaded, or in data/Attachments), with the state of
	its data (IntegrityISDataState, as the portal's QIAttachmentIntegrityState numbers it: 0 validated, 2 no longer usable)."""
	att = parse_in(p["XmlIn"]).find("Attachment")
	res = ET.Element("DownloadResponse")
	out = ET.SubElement(res, "Attachment", {"IC": att.get("IC", ""), "U": att.get("U", "")})
	path = find_attachment(att.get("IC"), att.get("U"))
	if path is None:
		out.attrib.update({"SizePart": "-1", "IntegrityFileSize": "0", "IntegrityMD5Hash": "", "IntegrityISDataState": "2"})
		return {"XmlOut": xml_out(res)}
	full = open(path, "rb").read()
	start, length = int(att.get("StartPosition") or 0), int(att.get("Length") or len(full))
	part = full[start:start + length]
	out.attrib.update({"FileName": os.path.basename(path).split("_", 2)[2], "SizePart": str(len(part)),
		"MD5HashPart": md5(part), "IsLastPart": "1" if start + length >= len(full) else "0",
		"IntegrityFileSize": str(len(full)), "IntegrityMD5Hash": md5(full), "IntegrityISDataState": "0"})
	ET.SubElement(out, "Data").text = base64.b64encode(part).decode()
	return {"XmlOut": xml_out(res)}


def download_update(op, p):
	"""Update packages from data/Updates, in parts; StartPosition counts from 1."""
	upd = parse_in(p["XmlIn"]).find("Update")
	path = os.path.join(DATA, "Updates", os.path.basename(upd.get("FileName") or ""))
	if not os.path.isfile(path):
		raise Fault("Update file %s not found." % upd.get("FileName"))
	full = open(path, "rb").read()
	start = max(int(upd.get("StartPosition") or 1), 1) - 1
	part = full[start:start + int(upd.get("Length") or len(full))]
	res = ET.Element("UpdateDataResponse")
	ET.SubElement(res, "Update", {"FileName": upd.get("FileName"), "Version": upd.get("Version", ""), "MD5HashFull": md5(full),
		"MD5HashPart": md5(part), "IsLastPart": "1" if start + len(part) >= len(full) else "0"})
	return {"XmlOut": xml_out(res), "Data": part}


def store_only(root):
	"""AddLogs, UpdateFinished: kept; the answer counts what was kept."""
	def handler(op, p):
		doc = parse_in(p["XmlIn"])
		keep(op, xml_out(doc))
		return {"XmlOut": "" if root is None else xml_out(ET.Element(root, {"Count": str(len(doc))}))}
	return handler


def connection_trace(op, p):
	doc = parse_in(p.get("XmlTrace") or "<ConnectionTrace/>")
	ET.SubElement(doc, "TraceItem", {"Date": now(), "Application": "QIAppServer", "Direction": "2",
		"RemoteAddress": p.get("RemoteUrl") or ""})
	keep(op, xml_out(doc))
	return {"XmlTrace": xml_out(doc)}


def qiws_test(op, p):
	res = ET.Element("QIWSTest", {"ExtAppID": p.get("ExtAppID") or "", "InternalID": p.get("InternalID") or ""})
	for i in range(int(p.get("Count") or 0)):
		ET.SubElement(res, "Item", {"No": str(i + 1), "Param": p.get("QIWSTestParam") or ""})
	return {"XmlOut": xml_out(res)}


# ---- MCL calls of the web forms: forms of data/Forms.xml; the answer ("Result") is a <Form> ----

def find_form(pfpfid):
	for form in ET.parse(os.path.join(DATA, "Forms.xml")).getroot():
		if form.get("PFPFID") == pfpfid:
			form.tail = None
			return form
	raise Fault("Function %s not found." % pfpfid)


def records(ds):
	"""The dataset's records: its own, or one per row of data/<Source>.xml (RecID IC,U; a value per field)."""
	if ds.get("Source"):
		for i, row in enumerate(ET.parse(os.path.join(DATA, ds.get("Source") + ".xml")).getroot()):
			rec = ET.SubElement(ds, "Record", {"RecID": "%s,%s" % (row.get("IC"), row.get("U")), "RecNo": str(i)})
			for f in ds.findall("Field"):
				if row.get(f.get("Name")) is not None:
					ET.SubElement(rec, "FieldValue", {"Name": f.get("Name"), "Value": row.get(f.get("Name"))})
	return ds.findall("Record")


def form_part(form, master_id=None, definition=True, data=True, filter=None, start=0, count=0):
	"""The form with its definition (fields) and/or data (records): MasterID keeps the records of that master,
	Filter (field=value) those with that value in datasets having the field, RecNoStart/RecNoCount (0: all) a page."""
	name, _, value = (filter or "").partition("=")
	for ds in form.iter("Dataset"):
		fields, recs = ds.findall("Field"), records(ds)
		for e in fields + recs:
			ds.remove(e)
		if definition:
			ds.extend(fields)
		if data:
			if master_id:
				ds.set("MasterIDParent", master_id)
			recs = [r for r in recs if (not master_id or r.get("MasterIDParent") in (None, master_id))
				and (not filter or name not in [f.get("Name") for f in fields]
					or any(v.get("Name") == name and v.get("Value") == value for v in r))]
			ds.extend(recs[start:start + count] if count else recs[start:])
	return form


def get_configuration(op, p):
	"""The user's main menu (his MainMenuID, else that of data/Forms.xml), caption and the texts of data/UITexts.xml."""
	u = users()[tickets.get(p.get("Ticket")) or p.get("User")]
	conf = ET.Element("Configuration")
	ET.SubElement(conf, "MainMenuID").text = u.get("MainMenuID") or ET.parse(os.path.join(DATA, "Forms.xml")).getroot().get("MainMenuID")
	ET.SubElement(conf, "UserCaption").text = u.get("Caption") or u.get("Login")
	texts = ET.SubElement(conf, "Texts")
	for t in ET.parse(os.path.join(DATA, "UITexts.xml")).getroot():
		ET.SubElement(texts, "LocalizedText", {"Name": t.get("IC"), "Value": t.get("ShortText")})
	return {"Result": xml_out(conf)}


def get_function(op, p):
	form = find_form(p.get("FunctionID"))
	return {"Result": xml_out(form_part(form, p.get("MasterID"), p.get("GetDefinition") == "true", p.get("GetData") == "true",
		p.get("Filter"), int(p.get("RecNoStart") or 0), int(p.get("RecNoCount") or 0)))}


def select_field(p):
	"""Field FieldName of dataset DSPFID; its SelectPFPFID names the form its value is chosen from (column SelectField)."""
	for ds in ET.parse(os.path.join(DATA, "Forms.xml")).getroot().iter("Dataset"):
		for f in ds.findall("Field"):
			if ds.get("DSPFID") == p.get("DSPFID") and f.get("Name") == p.get("FieldName"):
				return f
	raise Fault("Field %s not found in dataset %s." % (p.get("FieldName"), p.get("DSPFID")))


def get_select_function(op, p):
	"""The data of the form the field's value is chosen from (no form when it has none), Filter narrowing it."""
	f = select_field(p)
	if not f.get("SelectPFPFID"):
		return {"Result": ""}
	return {"Result": xml_out(form_part(find_form(f.get("SelectPFPFID")), definition=False, filter=p.get("Filter")))}


def execute_select_function(op, p):
	"""The data form back with the chosen record's SelectField value in field FieldName of the original record."""
	f = select_field(p)
	form, sel = parse_in(p.get("XmlData")), parse_in(p.get("XmlDataSelectFunction"))
	chosen, orig = sel.find("CurrentRecord"), sel.find("OriginalRecord")
	value = next((v.get("Value") for v in (chosen if chosen is not None else []) if v.get("Name") == f.get("SelectField")), None)
	if value is None or orig is None:
		raise Fault("No record chosen for %s." % p.get("FieldName"))
	for ds in form.iter("Dataset"):
		for rec in ds.findall("Record"):
			if ds.get("DSPFID") == p.get("DSPFID") and (rec.get("RecID") or rec.get("RecNo")) == (orig.get("RecID") or orig.get("RecNo")):
				fv = next((v for v in rec.findall("FieldValue") if v.get("Name") == p.get("FieldName")), None)
				if fv is None:
					fv = ET.SubElement(rec, "FieldValue", {"Name": p.get("FieldName")})
				fv.set("Value", value)
	return {"Result": xml_out(form)}


def execute_function(op, p):
	"""Opens form PFPFID for the record the function was called on (its RecID the master)."""
	rec = parse_in(p.get("xmlData")).find("Record")
	return {"Result": xml_out(form_part(find_form(p.get("PFPFID")), rec.get("RecID") if rec is not None else None))}


def form_data(op, p):
	"""MCLSetData / MCLProcessData: records checked for the fields the form requires, new ones (no RecID) numbered,
	kept; the form comes back."""
	form = parse_in(p.get("XmlData") or p.get("xmlData"))
	defs = {ds.get("DSPFID"): ds for ds in find_form(form.get("PFPFID")).iter("Dataset")}
	for ds in form.iter("Dataset"):
		required = [f.get("Name") for f in defs.get(ds.get("DSPFID"), ds).findall("Field") if f.get("Required") == "true"]
		for i, rec in enumerate(ds.findall("Record")):
			values = {v.get("Name"): v.get("Value") for v in rec.findall("FieldValue")}
			missing = [n for n in required if not values.get(n)]
			if missing:
				raise Fault("%s: %s required." % (defs.get(ds.get("DSPFID"), ds).get("Caption"), ", ".join(missing)))
			if not rec.get("RecID"):
				rec.set("RecID", next_ic() + ",1")
			rec.set("RecNo", str(i))
	keep(op, xml_out(form))
	return {"Result": xml_out(form)}


def login_registration(op, p):
	"""A new account from XmlIn (Registration: Login, Password, FirstName, Surname...), kept in received/Users.xml;
	a user registering his own login (first password) gets that password. NewAccount 1: done, Message tells."""
	reg = parse_in(p.get("XmlIn"))
	keep(op, xml_out(reg))
	login, password = reg.findtext("Login") or "", reg.findtext("Password") or ""
	caller = tickets.get(p.get("Ticket")) or p.get("User")
	if not login or not password:
		return {"Result": "", "NewAccount": 0, "Message": "Login and password are required."}
	if login in users() and login != caller:
		return {"Result": "", "NewAccount": 0, "Message": "Login %s already exists." % login}
	path = os.path.join(RECEIVED, "Users.xml")
	root = ET.parse(path).getroot() if os.path.exists(path) else ET.Element("Users")
	for u in root.findall("User"):
		if u.get("Login") == login:
			root.remove(u)
	caption = " ".join(n for n in (reg.findtext("FirstName"), reg.findtext("Surname")) if n)
	ET.SubElement(root, "User", {"Login": login, "Password": password, "Caption": caption or login})
	with open(path, "w", encoding="utf-8") as f:
		f.write(xml_out(root))
	return {"Result": "", "NewAccount": 1, "Message": ("Password of %s set." if login == caller else "Account %s created.") % login}


HANDLERS = {
	"CreateOrder": create_order,
	"CreateTicket": create_record({"HelpDeskTicket"}),
	"CreateTicketDesc": create_record({"HelpDeskTicketDesc"}),
	"Registration": create_record({"Login", "Organization", "Person"}),
	"CreateAttachment": create_attachment,
	"DownloadAttachments": download_attachments,
	"DownloadUpdate": download_update,
	"AddLogs": store_only("Logs"),
	"UpdateFinished": store_only(None),
	"ConnectionTrace": connection_trace,
	"QIWSTest": qiws_test,
	"MCLGetConfiguration": get_configuration,
	"MCLGetFunction": get_function,
	"MCLGetSelectFunction": get_select_function,
	"MCLExecuteSelectFunction": execute_select_function,
	"MCLExecuteFunction": execute_function,
	"MCLSetData": form_data,
	"MCLProcessData": form_data,
	"MCLLoginRegistrationRequest": login_registration,
}


def call(op, p):
	if op in ("Login", "LoginMobileExt"):
		check_user(p.get("User"), p.get("Password"))
		ticket = uuid.uuid4().hex.upper()
		tickets[ticket] = p.get("User")
		return {op + "Result": ticket}
	if op == "Logout":
		if tickets.pop(p.get("Ticket"), None) is None:
			raise Fault("Ticket is invalid.", "soap:Client.SessionError")
		return {}
	name = op[:-3] if op.endswith("_ex") else op
	if op.endswith("_ex"):
		check_user(p.get("User"), p.get("Password"))
	elif "Ticket" in p and p["Ticket"] not in tickets:
		raise Fault("Ticket is invalid.", "soap:Client.SessionError")
	if name in HANDLERS:
		out = HANDLERS[name](name, p)
		return {(op + "Result" if k == "Result" else k): v for k, v in out.items()}
	if os.path.exists(os.path.join(DATA, name + ".xml")):
		return catalogue(name, p)
	raise Fault("Method %s is not supported by this server." % op)


# ---- SOAP 1.1 RPC/encoded over HTTP ----

def soap_params(body_elem, body):
	ids = {e.get("id"): e for e in body if e.get("id")}
	params = {}
	for e in body_elem:
		if e.get("href"):
			e = ids.get(e.get("href").lstrip("#"), e)
		params[local(e.tag)] = None if e.get("{%s}nil" % XSI) == "true" else (e.text or "")
	return params


def soap_response(op, out):
	parts = []
	for name, value in out.items():
		if isinstance(value, bytes):
			parts.append('<%s xsi:type="xsd:base64Binary">%s</%s>' % (name, base64.b64encode(value).decode(), name))
		elif isinstance(value, int):
			parts.append('<%s xsi:type="xsd:int">%d</%s>' % (name, value, name))
		else:
			text = (value or "").replace("&", "&amp;").replace("<", "&lt;").replace(">", "&gt;")
			parts.append('<%s xsi:type="xsd:string">%s</%s>' % (name, text, name))
	return ('<?xml version="1.0" encoding="utf-8"?><soap:Envelope xmlns:soap="%s" xmlns:soapenc="http://schemas.xmlsoap.org/soap/encoding/" '
		'xmlns:xsi="%s" xmlns:xsd="http://www.w3.org/2001/XMLSchema"><soap:Body soap:encodingStyle="http://schemas.xmlsoap.org/soap/encoding/">'
		'<tns:%sResponse xmlns:tns="urn:AppServer">%s</tns:%sResponse></soap:Body></soap:Envelope>' % (SOAP, XSI, op, "".join(parts), op))


def soap_fault(msg, code="soap:Server"):
	msg = msg.replace("&", "&amp;").replace("<", "&lt;").replace(">", "&gt;")
	return ('<?xml version="1.0" encoding="utf-8"?><soap:Envelope xmlns:soap="%s"><soap:Body><soap:Fault>'
		'<faultcode>%s</faultcode><faultstring>%s</faultstring><detail /></soap:Fault></soap:Body></soap:Envelope>' % (SOAP, code, msg))


class Handler(BaseHTTPRequestHandler):
	def do_POST(self):
		raw = self.rfile.read(int(self.headers.get("Content-Length") or 0))
		try:
			body = ET.fromstring(raw).find("{%s}Body" % SOAP)
			call_elem = next(e for e in body if not e.get("id"))
			op = local(call_elem.tag)
			with lock:
				status, text = 200, soap_response(op, call(op, soap_params(call_elem, body)))
		except Fault as e:
			status, text = 500, soap_fault(str(e), e.code)
		except Exception as e:
			status, text = 500, soap_fault("%s: %s" % (type(e).__name__, e))
		data = text.encode("utf-8")
		self.send_response(status)
		self.send_header("Content-Type", "text/xml; charset=utf-8")
		self.send_header("Content-Length", str(len(data)))
		self.end_headers()
		self.wfile.write(data)

	def log_message(self, fmt, *args):
		sys.stderr.write("%s %s\n" % (now(), fmt % args))


if __name__ == "__main__":
	os.makedirs(RECEIVED, exist_ok=True)
	server = ThreadingHTTPServer(("127.0.0.1", int(os.environ.get("QI_APPSERVER_PORT", "8093"))), Handler)
	print("QIAppServer stand-in on http://127.0.0.1:%d/ (data %s)" % (server.server_port, DATA), flush=True)
	server.serve_forever()
