/*
 * Runs an HTTP server in debug builds that shows the scene's transform hierarchy and each
 * component's fields and properties as HTML forms. It writes posted form values back into those
 * components by reflection. The listener accepts one request at a time on a pool thread and only
 * queues its context. Update then processes queued requests on the main thread, where Unity
 * objects may be touched, and ProcessRequest re-arms the listener after each reply. Form input
 * names are dotted member paths, and SetMemberValue parses those same paths when a form is posted.
 */
using UnityEngine;
using System;
using System.Text;
using System.Net;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Collections.Specialized;
using System.Reflection;

public class PropertyServer : MonoBehaviour
{
	/// <summary>
	/// showProperties lists a component's properties as well as its fields. showPrivateFields and
	/// showPrivateProperties widen the reflection flags below to non-public members.
	/// </summary>
	public bool showProperties = true;
	public bool showPrivateFields = true;
	public bool showPrivateProperties = false;
	public TextAsset template;
	
	/// <summary>
	/// One step of a member path: the member read and the object it was read from, or, with member
	/// null, an array and the index taken from it.
	/// </summary>
	internal struct MemberTraversalInfo
	{
		public MemberInfo member;
		public object parentObj;
		public int arrayIndex;
		
		public MemberTraversalInfo(MemberInfo member, object parentObj, int arrayIndex)
		{
			this.member = member;
			this.arrayIndex = arrayIndex;
			this.parentObj = parentObj;
		}
	}
	
	BindingFlags FieldFlags
	{ 
		get
		{
			BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
			
			if (showPrivateFields)
				flags |= BindingFlags.NonPublic;
			return flags;
		}
	}
	
	BindingFlags PropertyFlags
	{ 
		get
		{
			BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
			if (showPrivateProperties)
				flags |= BindingFlags.NonPublic;
			return flags;
		}
	}
	
	HttpListener httpListener;
	public int port = 10800;
	/// <summary>
	/// Filled by ListenerCallback on a pool thread and drained by Update on the main thread; both
	/// sides lock it.
	/// </summary>
	List<HttpListenerContext> tasks = new List<HttpListenerContext>();
	
	void OnEnable()
	{	
		// In the editor, running in background keeps Update, and so request handling, going while
		// the game view lacks focus.
		if(Application.isEditor)
			Application.runInBackground = true;
		
		if(httpListener == null && Debug.isDebugBuild)
			StartServer();
	}
	
	void OnDisable()
	{
		// Closing and clearing the listener lets a later OnEnable build a fresh one, since the
		// null check there decides whether to start.
		if(httpListener != null)
		{
			httpListener.Close();
			httpListener = null;
		}
	}
	
	void Update()
	{
		if(tasks.Count > 0)
		{
			lock(tasks)
			{
				foreach(HttpListenerContext task in tasks)
				{	
					ProcessRequest(task);
				}
				tasks.Clear();
			}
		}
	}
	
	public void StartServer()
	{
		if(httpListener == null)
		{
			httpListener = new HttpListener();
			// The + wildcard matches any host name on the given port.
			httpListener.Prefixes.Add("http://+:" + port + "/");
		}
		httpListener.Start();
		// Only one accept is outstanding at a time. ProcessRequest issues the next one, so
		// requests are served strictly one after another.
		httpListener.BeginGetContext(ListenerCallback, httpListener);
	}
	
	public void StopServer()
	{
		if(httpListener != null)
			httpListener.Stop();
	}
	
	void ListenerCallback(IAsyncResult result)
	{
		HttpListener listener = (HttpListener)result.AsyncState;
		// If the listener has stopped, the callback returns without ending the request and queues
		// nothing.
		if(!listener.IsListening)
			return;
		HttpListenerContext context = listener.EndGetContext(result);
		
		lock(tasks)
		{
			tasks.Add(context);
		}
	}
	
	void ProcessRequest(HttpListenerContext context)
	{
		HttpListenerRequest request  = context.Request;
		HttpListenerResponse response = context.Response;
		Stream output = response.OutputStream;
		
		string path = request.Url.AbsolutePath;
		
		NameValueCollection queryStringNVC = request.QueryString;
		// objId is a Transform's instance ID as written into the tree markup, for example
		// ?objId=-1234. An absent or non-numeric value leaves nothing selected.
		string objId = queryStringNVC.Get("objId");
		
		int parsedId = -1;
		Transform selectedTransform = null;
		
		if(objId != null && int.TryParse(objId, out parsedId))
		{	
			selectedTransform = GetObjectFromId(parsedId);
		}
		
		// Posted values are applied before the page is built, so the reply already shows them. The
		// component is looked up by the type name in the query string, and a null result makes
		// ProcessPostedData do nothing.
		if(request.HttpMethod == "POST" && selectedTransform != null)
		{
			string compName = queryStringNVC.Get("component");
			object component = selectedTransform.GetComponent(compName);
			ProcessPostedData(request,component);
		}
		
		StringBuilder html = new StringBuilder();
		string outputText = null;
		// /Inspect returns only the inspector markup for the selected object. Without a selection,
		// outputText stays null and the reply is 404.
		if(path == "/Inspect")
		{
			if(selectedTransform != null)
			{
				GetPropertyPageForGameObject(selectedTransform.gameObject,html);
				outputText = html.ToString();
			}
		}
		else
		{
			// Any other path returns the object tree plus the inspector, substituted into the
			// template at $PAGE_CONTENT. With no template assigned, the reply is also 404.
			html.Append("<div id=\"objTreeDiv\">");
			GetObjectListHtml(html);
			html.Append("</div>");
			
			html.Append("<div id=\"inspectorDiv\">");
			if(selectedTransform != null)
				GetPropertyPageForGameObject(selectedTransform.gameObject,html);
			html.Append("</div>");
			string content = html.ToString();
			if(template)
			{
				outputText = template.text.Replace("$PAGE_CONTENT",content);
			}
		}
		
		if(outputText != null)
		{
			response.KeepAlive = false;
			response.StatusCode = 200;
            response.StatusDescription = "OK";
			byte[] buffer = Encoding.UTF8.GetBytes(outputText);
			response.ContentLength64 = buffer.Length;
			output.Write(buffer,0,buffer.Length);
		}
		else
		{
			response.KeepAlive = false;
			response.StatusCode = 404;
			response.StatusDescription = "Not Found";
		}
		
		// Closing the output stream sends the response, and the next BeginGetContext lets the
		// server accept another request.
		output.Close();
	
		httpListener.BeginGetContext(ListenerCallback, httpListener);
	}
	
	void GetObjectListHtml(StringBuilder sb)
	{
		List<Transform> objs = GetAllObjectsInScene(true);
		GetObjectSubTree(objs,sb);
	}
	
	void GetObjectSubTree(IEnumerable subTree, StringBuilder sb)
	{
		sb.Append("<ul class=\"objTree\">");
		
		// Enumerating a Transform yields its direct children, so passing obj below recurses one
		// level down. The top call gets the list of root transforms.
		foreach(Transform obj in subTree)
		{
			sb.Append("<li>");
			// The checkbox id is the instance ID, which treeObjClick also receives. Leaves get a
			// hidden label so no expander shows.
			sb.Append("<input type=\"checkbox\" class=\"treeExpander\" id=\"" + obj.GetInstanceID() + "\"/><label for=\"" + obj.GetInstanceID() + "\"");
			
			if(obj.childCount == 0)
			{
				sb.Append("style=\"visibility: hidden;\"");
			}
			sb.Append("></label>");
			
			sb.Append("<a class=\"treeObj\" onclick=\"treeObjClick(" + obj.GetInstanceID() + ")\">");
			sb.Append(obj.name);	
			sb.Append("</a>");

				GetObjectSubTree(obj,sb);

			sb.Append("</li>");
		}
		
		sb.Append("</ul>");
	}
	
	/// <summary>
	/// Parses the body as form-urlencoded: pairs are split on &amp;, each is split at its first =,
	/// and both halves are URL-unescaped. A pair without = is skipped. Each key is a member path
	/// applied on its own, and SetMemberValue's result is discarded.
	/// </summary>
	void ProcessPostedData(HttpListenerRequest request, object selected)
	{
		if(selected == null)
			return;
		
		Encoding enc = request.ContentEncoding;
		StreamReader reader = new StreamReader(request.InputStream,enc);

		string body = reader.ReadToEnd();
		
		request.InputStream.Close();
		reader.Close();
			
		string[] fields = body.Split(new char[]{'&'});
		foreach(string field in fields)
		{
			int first = field.IndexOf('=');
			if(first == -1)
				continue;
			
			string key = WWW.UnEscapeURL(field.Substring(0,first));
			string value = WWW.UnEscapeURL(field.Substring(first+1));
			
	        SetMemberValue(selected, key, value);
		}
	}
	
	/// <summary>
	/// Resolves a path such as "position.x" or "points[2].y" on rootObj and assigns the converted
	/// string. Returns false when a name is not found, conversion fails or a needed property is
	/// read-only. The first loop walks down recording each owner. The second walks back up, writing
	/// value types into their owners, because reading a struct member gives a boxed copy that must
	/// be stored back.
	/// </summary>
	bool SetMemberValue(object rootObj, string memberName, string valueString)
	{
		Type type = rootObj.GetType();
		
		//split (in case of sub properties and arrays)
		string[] names = memberName.Split(new char[]{'.'});
		
		List<MemberTraversalInfo> members = new List<MemberTraversalInfo>();
		object memberObj = rootObj;
		for(int i=0; i < names.Length; i++)
		{
			MemberInfo member = null;
			int arrayIndex = -1;
			object memberValue = null;
			string arrayIndexStr = null; 
			
			// A bracketed suffix is split off as index text. It is used only when the member turns
			// out to be an array; otherwise it is dropped.
			int openParen = names[i].IndexOf('[');
			int closeParen = names[i].IndexOf(']');
			if(	openParen != -1 && 
				closeParen != -1 &&
				openParen < closeParen &&
				openParen < names[i].Length && closeParen < names[i].Length)
			{
				arrayIndexStr = names[i].Substring(openParen+1,closeParen-openParen-1);
				names[i] = names[i].Substring(0,openParen);
			}
			
			//lookup the field
			member = type.GetField(names[i],FieldFlags);
			if(member == null)
			{
				member = type.GetProperty(names[i],PropertyFlags);
			}
			
			if(member != null)
			{
				PropertyInfo propInfo = null;
				FieldInfo fieldInfo = null;
				if(member.MemberType == MemberTypes.Property)
				{
					propInfo = (PropertyInfo)member;
					type = propInfo.PropertyType;
					memberValue = propInfo.GetValue(memberObj,null);
				}
				else
				{
					fieldInfo = (FieldInfo)member;
					type = fieldInfo.FieldType;
					memberValue = fieldInfo.GetValue(memberObj);
				}
				// Records the member with the object it came from, so the second loop can write
				// into that owner.
				members.Add(new MemberTraversalInfo(member, memberObj, -1));
					
				if(arrayIndexStr != null && type.IsArray)
				{
					arrayIndex = int.Parse(arrayIndexStr);
					// An array step gets its own entry, with member null and the array as owner.
					// type becomes the element's runtime type when the element is not null.
					members.Add(new MemberTraversalInfo(null, memberValue, arrayIndex));
					memberValue = ((Array)memberValue).GetValue(arrayIndex);
					if(memberValue != null)
						type = memberValue.GetType();
				}
				memberObj = memberValue;
			}
			else
			{
				return false;
			}
		}
		
		// Trace for "position.x" with value "3.5", where position is a Vector3 field: the entries
		// are (position, component) and (x, boxed Vector3). At the last entry, 3.5 is converted to
		// float and set on the boxed copy. At position, a value type, that boxed copy is written
		// into the component.
		for(int i = members.Count-1; i >= 0; i--)
		{
			MemberInfo member = members[i].member;
			PropertyInfo propInfo = null;
			FieldInfo fieldInfo = null;
			
			if(member != null)
			{
				if(member.MemberType == MemberTypes.Property)
				{
					propInfo = (PropertyInfo)member;
					type = propInfo.PropertyType;
				}
				else
				{
					fieldInfo = (FieldInfo)member;
					type = fieldInfo.FieldType;
				}
				
				object newValue = null;
				// Only the deepest member receives the parsed string. Enums parse by name, other
				// types go through Convert.ChangeType, and any exception returns false.
				if(i == members.Count-1)
				{
					try
					{
						if(type.IsEnum)
						{
							newValue = Enum.Parse(type, valueString);
						}
						else
						{
							newValue = Convert.ChangeType(valueString,type);
						}
					}
					catch(Exception)
					{
						return false;
					}
				}
				else if(type.IsValueType)
				{
					newValue = members[i+1].parentObj;
				}
				else if(type.IsClass) //class are set via reference so we should be done bubbling up.
				{
					break;
				}
				
				if(newValue != null)
				{
					if(fieldInfo != null)
					{
						fieldInfo.SetValue(members[i].parentObj,newValue);
					}
					else if(propInfo != null)
					{
						// A read-only property ends the walk with false, though writes already
						// made lower in the path stay in place.
						if(!propInfo.CanWrite)
							return false;
					
						propInfo.SetValue(members[i].parentObj, newValue, null);
					}
				}
			}
			else
			{
				((Array)members[i].parentObj).SetValue(members[i+1].parentObj,members[i].arrayIndex);
			}
		}
		
		return true;
	}
	
	void GetPropertyPageForGameObject(GameObject obj, StringBuilder sb)
	{
		// Each component gets its own section. objId is the transform's instance ID, the same one
		// the tree uses, and it prefixes each form name, as in "1234.Rigidbody".
		Component[] components = obj.GetComponents<Component>();
		string objId = obj.transform.GetInstanceID().ToString();
		
		foreach(Component comp in components)
		{
			Type type = comp.GetType();
			string typeName = type.Name;
			GetObjectDiv(comp,objId,typeName,sb);
		}
	}
	
	void GetObjectDiv(object obj, string id, string typeName, StringBuilder sb)
	{
		sb.Append("<div class=\"inspectorObject\">");
		
		sb.Append("<input type=\"checkbox\" class=\"treeExpander\" id=\"" + typeName + "\"/>");
		sb.Append("<label for=\"" + typeName + "\">" + typeName + "</label>");
		GetMemberForm(obj,id,typeName,sb);
			
		sb.Append("</div>");
	}
	
	void GetMemberForm(object obj, string id, string typeName, StringBuilder sb)
	{
		sb.Append("<form  name=\"" + id + "." + typeName + "\" class=\"propertyForm\" method=\"post\">");
		sb.Append("<table>");
		
		bool needsSubmit = false;
		bool getProperties = showProperties;
		
		needsSubmit = GetFormContentForObject(obj,sb,null,0,getProperties);	
		sb.Append("</table>");
		
		// The Submit button appears only when at least one member row was written.
		if(needsSubmit)
			sb.Append("<button onclick=\"submitForm(event)\" type=\"button\">Submit</button>");
		sb.Append("</form>");
	}
	
	bool GetFormContentForObject(object obj, StringBuilder sb, string parentName = null, int depth = 0, bool getProperties = false)
	{
		Type type = obj.GetType();
		bool needsSubmit = false;
		
		// Properties are listed only at the top call, because nested calls from
		// GetFormContentForMember leave getProperties at its default false; structs and array
		// elements therefore show fields only. Obsolete properties are skipped.
		if(getProperties && depth <= 2)
		{
			PropertyInfo[] props = type.GetProperties(PropertyFlags);
			foreach(PropertyInfo prop in props)
			{
				Type memberType = prop.PropertyType;
				
				//getting static compile warnings for these
				#pragma warning disable 612
				object[] attribs = prop.GetCustomAttributes(typeof(ObsoleteAttribute),false);
				#pragma warning restore 612
				if(attribs != null && attribs.Length > 0)
					continue;
					
				if(GetFormContentForMember(obj,prop,memberType,sb,parentName, depth))
					needsSubmit = true;
			}
		}
		
		FieldInfo[] fields = type.GetFields(FieldFlags);
		foreach(FieldInfo field in fields)
		{
			Type memberType =  field.FieldType;
			
			if(GetFormContentForMember(obj,field,memberType,sb,parentName,depth))
				needsSubmit = true;
		}
		return needsSubmit;
	}
		
	/// <summary>
	/// Writes one table row, or an expandable section for structs and arrays, and returns true only
	/// when something was written.
	/// </summary>
	bool GetFormContentForMember(object obj, MemberInfo memberInfo, Type memberType, StringBuilder sb, string parentName, int depth = 0)
	{
		//we dont deal with Unity components
		if(memberType.IsSubclassOf(typeof(Component)))
			return false;
		
		//dealing with nested classes gets complicated - skip them
		if(memberType.IsClass && !memberType.IsArray && memberType != typeof(string))
			return false;
		
		// Dotted path in the form SetMemberValue parses, for example "offset.x" or
		// "items[0].speed".
		string fullMemberName = parentName != null ? parentName + "." + memberInfo.Name : memberInfo.Name; 

		//write out the input tag
		bool isProperty = false;
		bool isReadOnly = false;
		
		FieldInfo fieldInfo = memberInfo as FieldInfo;
		PropertyInfo propInfo = memberInfo as PropertyInfo;
		
		object memberValue = null;
		if(fieldInfo != null)
		{
			memberValue = fieldInfo.GetValue(obj);
		}
		else if(propInfo != null)
		{
			// Write-only properties and null values produce no row. Read-only properties still
			// show but are marked disabled or readonly below.
			memberValue = propInfo.CanRead ? propInfo.GetValue(obj,null) : null;
			isProperty = true;
			
			if(!propInfo.CanWrite)
			{
				isReadOnly = true;
			}
			
			if(!propInfo.CanRead)
				return false;
		}
		
		if(memberValue == null)
			return false;
		
		string dummyName = memberInfo.Name;
		
		//correct the name
		StringBuilder strBuilder = new StringBuilder(dummyName.Length*6);
		foreach(char c in dummyName) {
		    strBuilder.Append("&#").Append((ushort)c).Append(';');
		}
		dummyName = strBuilder.ToString();
		
		// Non-primitive, non-enum, non-string types reaching here are structs or arrays.
		// Class-typed properties, including arrays held in properties, are dropped.
		if(!memberType.IsPrimitive && !memberType.IsEnum && memberType != typeof(string)) //object type
		{
			if(memberType.IsClass && isProperty)
				return false;
			
			string expanderId = fullMemberName + "(expander)";
			sb.Append("<tr class=\"expandableMemberName\"><td colspan=\"2\">");
			sb.Append("<input type=\"checkbox\" onClick=\"inspectorExpandClick('" + fullMemberName + "')\" class=\"treeExpander\" id=\"" + expanderId + "\"/>");
			sb.Append("<label for=\"" + expanderId + "\">" + dummyName + "</label>");
			sb.Append("</td></tr>");
			sb.Append("<tbody class=\"expandableMember\" id=\"" + fullMemberName + "\">");
			if(memberType.IsArray)
			{	
				Array arr = (Array)memberValue;
				int size = 0;
				// size counts every element, null ones included, so the bracket index stays equal
				// to the array index SetMemberValue will use.
				foreach(object element in arr)
				{
					if(element != null) GetFormContentForObject(element,sb,fullMemberName + "[" + size + "]",depth+1);
					size++;
				}
			}
			else
			{
				GetFormContentForObject(memberValue,sb,fullMemberName,depth+1);
			}
				
			sb.Append("</tbody>");
		}
		else //primitives
		{
			sb.Append("<tr>");
			sb.Append("<td class=\"memberName\">");
			sb.Append(dummyName);
			sb.Append("</td><td class=\"memberValue\">");
			//do popup for enums
			if(memberType.IsEnum)
			{
				// The select's name is the member path, so a change posts path=OptionName, which
				// Enum.Parse reads back. The option equal to the current value is marked selected.
				sb.Append("<select onchange=\"submitChanges(event)\" name=\"");
				sb.Append(fullMemberName);
				sb.Append("\" size=\"1\"");
				if(isReadOnly)
					sb.Append(" disabled");
				sb.Append(">");
				
				string[] names = System.Enum.GetNames(memberType);
				Array values = System.Enum.GetValues(memberType);
				
				for(int j = 0; j < names.Length; j++)
				{
					sb.Append("<option " + ((memberValue.Equals(values.GetValue(j)) ) ? "selected" : string.Empty) + ">" + names[j] + "</option>");
				}
				sb.Append("</select>");
			}
			else if(memberType.Name == "Boolean")
			{
				// Posts "true" when checked.
				sb.Append("<input type=\"checkbox\" onchange=\"submitChanges(event)\" name=\"" + fullMemberName + "\" value=\"true\"");
				if((bool)memberValue)
					sb.Append("checked");
				if(isReadOnly)
					sb.Append(" disabled");
				sb.Append(" />");
			}
			else
			{
				// Other primitives use a text box holding the value's ToString().
				sb.Append("<input onchange=\"submitChanges(event)\" type=\"text\" name=\"");
				sb.Append(fullMemberName);
				sb.Append("\" value=\"");
				sb.Append(memberValue.ToString());
				sb.Append("\"");
				if(isReadOnly)
					sb.Append(" readonly=\"readonly\"");
				sb.Append("/>");
			}
			sb.Append("</td>");
			sb.Append("</tr>");
		}
	
		return true;
	}
	
	List<Transform> GetAllObjectsInScene(bool onlyRootObjects = false)
	{
		List<Transform> gameObjects = new List<Transform>();
		
		// FindObjectsOfTypeAll also returns objects outside the open scene, such as prefab assets.
		// Only transforms whose hideFlags exactly equal HideAndDontSave or NotEditable are
		// filtered out.
		Transform[] results =  Resources.FindObjectsOfTypeAll(typeof(Transform)) as Transform[];
		foreach(Transform trans in results)
		{
			if(onlyRootObjects && trans.parent != null)
				continue;
			
			if(trans.hideFlags == HideFlags.HideAndDontSave || trans.hideFlags == HideFlags.NotEditable)
				continue;
			
			gameObjects.Add(trans);
		}

		return gameObjects;
	}
	
	Transform GetObjectFromId(int id)
	{
		// Searches every transform, not only roots, and returns null when no instance ID matches.
		List<Transform> gameObjects = GetAllObjectsInScene(false);
		return gameObjects.Find(delegate(Transform obj){return obj.GetInstanceID() == id;});
	}
}
