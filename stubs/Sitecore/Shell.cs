// Stand-in for Sitecore (the host program, not served by any registry): Sheer UI, the Experience Editor's commands,
// the Content Editor's image field and field validators. Nothing goes to a browser: each client command is recorded
// in Context.ClientPage.ClientResponse for the host to read, and the host's PostBack hands a dialog's result back.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Web;
using System.Web.UI;
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.Data.Fields;
using Sitecore.IO;
using Sitecore.Pipelines;
using Sitecore.Pipelines.RenderField;
using Sitecore.Shell.Applications.ContentEditor;
using Sitecore.Shell.Framework.Commands;
using Sitecore.Text;
using Sitecore.Web.UI.HtmlControls;
using Sitecore.Web.UI.Sheer;
using Sitecore.Web.UI.XamlSharp;

namespace Sitecore.Web.UI.Sheer
{
    public class ClientPipelineArgs
    {
        internal bool Waiting;

        public NameValueCollection Parameters { get; internal set; }

        public bool IsPostBack { get; internal set; }

        public string Result { get; internal set; }

        public bool HasResult => !string.IsNullOrEmpty(Result) && Result != "undefined";

        public void WaitForPostBack() => Waiting = true;
    }

    public class ClientPage
    {
        private object _target;
        private MethodInfo _method;
        private ClientPipelineArgs _waiting;

        public ClientResponse ClientResponse { get; } = new ClientResponse();

        public bool Modified { get; set; }

        public void Start(object target, string methodName) => Start(target, methodName, new NameValueCollection());

        // Runs the named method of the target's own type first (a "new" method hides its base's).
        public void Start(object target, string methodName, NameValueCollection parameters)
        {
            MethodInfo method = null;
            for (var type = target.GetType(); method == null; type = type.BaseType)
            {
                method = type.GetMethod(methodName, BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
            }

            _target = target;
            _method = method;
            Run(new ClientPipelineArgs { Parameters = parameters });
        }

        // The host's post-back: the dialog's result resumes the method that waits for it.
        public void PostBack(string result)
        {
            var args = _waiting ?? throw new InvalidOperationException("Nothing waits for a post-back.");
            args.IsPostBack = true;
            args.Result = result;
            Run(args);
        }

        public string GetClientEvent(string message) => "scForm.postEvent(this,event,'" + message + "')";

        private void Run(ClientPipelineArgs args)
        {
            args.Waiting = false;
            _method.Invoke(_method.IsStatic ? null : _target, new object[] { args });
            _waiting = args.Waiting ? args : null;
        }
    }

    public class ClientCommand
    {
        public string Command { get; set; }

        public string Id { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }
    }

    public class ClientResponse
    {
        public List<ClientCommand> Commands { get; } = new List<ClientCommand>();

        /// <summary>
        /// Only the header and URL are recorded, whereas Sitecore's options also carry size and
        /// response settings to the browser.
        /// </summary>
        public void ShowModalDialog(ModalDialogOptions options) => Add("ShowModalDialog", null, options.Header, options.Url);

        internal void Add(string command, string id, string name, string value) =>
            Commands.Add(new ClientCommand { Command = command, Id = id, Name = name, Value = value });
    }

    public class ModalDialogOptions
    {
        public ModalDialogOptions(string url)
        {
            Url = url;
        }

        public string Url { get; }

        public string Header { get; set; }
    }

    public static class SheerResponse
    {
        private static ClientResponse Response => Context.ClientPage.ClientResponse;

        public static void ShowModalDialog(string url, bool response) => Response.Add("ShowModalDialog", null, null, url);

        /// <summary>
        /// Width, height, message and the response flag are dropped here and the same command is
        /// recorded either way, whereas Sitecore sends them with the dialog command.
        /// </summary>
        public static void ShowModalDialog(string url, string width, string height, string message, bool response) => Response.Add("ShowModalDialog", null, null, url);

        public static void SetAttribute(string id, string name, string value) => Response.Add("SetAttribute", id, name, value);

        public static void SetInnerHtml(string id, string html) => Response.Add("SetInnerHtml", id, null, html);

        public static void Eval(string script) => Response.Add("Eval", null, null, script);

        public static void Alert(string text) => Response.Add("Alert", null, null, text);
    }

    public class Message
    {
        private readonly NameValueCollection _arguments = new NameValueCollection();

        public Message(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public string this[string key]
        {
            get => _arguments[key];
            set => _arguments[key] = value;
        }
    }
}

namespace Sitecore.Shell.Framework.Commands
{
    public class CommandContext
    {
        public NameValueCollection Parameters { get; } = new NameValueCollection();
    }

    public abstract class Command
    {
        public abstract void Execute(CommandContext context);
    }

    /// <summary>
    /// An unknown name makes Last throw in this stub, whereas Sitecore's GetCommand returns null
    /// for a command that is not registered.
    /// </summary>
    public static class CommandManager
    {
        // The command registered under the name in <commands> (the last registration wins).
        public static Command GetCommand(string name) =>
            (Command)Factory.CreateObject(Factory.Select("commands/command").Last(command => (string)command.Attribute("name") == name));
    }
}

namespace Sitecore.Shell.Applications.WebEdit.Commands
{
    public abstract class WebEditCommand : Command
    {
        // The host here hands a command its parameters one by one, so there is nothing to explode.
        public static void ExplodeParameters(CommandContext context)
        {
        }
    }

    public abstract class WebEditImageCommand : WebEditCommand
    {
        public override void Execute(CommandContext context)
        {
            ExplodeParameters(context);
            Context.ClientPage.Start(this, "Run", context.Parameters);
        }

        // The field's HTML as the renderField pipeline renders it.
        public static string RenderImage(ClientPipelineArgs args, string value)
        {
            // The pipeline here gets only the value and the type key, and args is not read,
            // whereas Sitecore's renders for the item and field that args' parameters name.
            var renderFieldArgs = new RenderFieldArgs { FieldTypeKey = "image", FieldValue = value };
            CorePipeline.Run("renderField", renderFieldArgs);
            return renderFieldArgs.Result.FirstPart;
        }
    }

    /// <summary>
    /// Empty in this stub, whereas Sitecore's ChooseImage opens a media browser and writes the
    /// picked image to the field.
    /// </summary>
    public class ChooseImage : WebEditImageCommand
    {
    }

    public class EditImage : WebEditImageCommand
    {
        /// <summary>
        /// Only opens the dialog and does nothing on post-back, whereas Sitecore's EditImage also
        /// takes the dialog's result and renders the changed image.
        /// </summary>
        protected static void Run(ClientPipelineArgs args) => Image.ShowMediaProperties(new XmlValue(args.Parameters["fieldValue"], "image"));
    }
}

namespace Sitecore.Web.UI.HtmlControls
{
    public class Edit : System.Web.UI.Control
    {
        public string Value { get; set; } = string.Empty;

        protected string ControlAttributes => " id=\"" + ID + "\" value=\"" + HttpUtility.HtmlAttributeEncode(Value) + "\"";
    }
}

namespace Sitecore.Shell.Applications.ContentEditor
{
    // The Content Editor's image field: the host hands it the field's XML with SetValue and reads it with GetValue.
    public class Image : Edit, IPostBackDataHandler
    {
        public virtual string Source { get; set; }

        protected XmlValue XmlValue { get; set; } = new XmlValue(string.Empty, "image");

        public void SetValue(string value) => XmlValue = new XmlValue(value, "image");

        public string GetValue() => XmlValue.ToString();

        public virtual void HandleMessage(Message message)
        {
            // Only contentimage:properties is handled here, whereas Sitecore's image field also
            // answers other contentimage messages, such as open and clear.
            if (message["id"] == ID && message.Name == "contentimage:properties")
            {
                Sitecore.Context.ClientPage.Start(this, "ShowProperties");
            }
        }

        protected void ShowProperties(ClientPipelineArgs args) => ShowMediaProperties(XmlValue);

        // Sitecore's properties dialog for a media-library image: the stand-in only opens it.
        internal static void ShowMediaProperties(XmlValue image)
        {
            var urlString = new UrlString(FileUtil.MakePath("/sitecore/shell", ControlManager.GetControlUrl(new ControlName("Sitecore.Shell.Applications.Media.ImageProperties"))));
            urlString.Add("id", image.GetAttribute("mediaid"));
            SheerResponse.ShowModalDialog(urlString.ToString(), true);
        }

        protected void SetModified() => Sitecore.Context.ClientPage.Modified = true;

        // The stand-in's input keeps no size of its own.
        protected void SetWidthAndHeightStyle()
        {
        }

        protected override void Render(HtmlTextWriter output) => DoRender(output);

        protected virtual void DoRender(HtmlTextWriter output) => output.Write("<input" + ControlAttributes + ">");

        protected virtual bool LoadPostData(string value)
        {
            if (value == null || value == Value)
            {
                return false;
            }

            Value = value;
            SetModified();
            return true;
        }

        bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection) => LoadPostData(postCollection[postDataKey]);

        void IPostBackDataHandler.RaisePostDataChangedEvent()
        {
        }
    }
}

namespace Sitecore.Data.Validators
{
    public enum ValidatorResult
    {
        Valid,
        Error
    }

    // The host sets the item and field to validate and the control's value, then calls Validate.
    [Serializable]
    public abstract class StandardValidator
    {
        protected StandardValidator()
        {
        }

        protected StandardValidator(SerializationInfo info, StreamingContext context)
        {
        }

        public abstract string Name { get; }

        public string ItemID { get; set; }

        public string FieldID { get; set; }

        public string ControlValidationValue { get; set; }

        public string Text { get; set; }

        public ValidatorResult Validate() => Evaluate();

        protected abstract ValidatorResult Evaluate();

        protected abstract ValidatorResult GetMaxValidatorResult();

        /// <summary>
        /// Always the master database here, whereas Sitecore reads the item from the database that
        /// the validator's item URI names.
        /// </summary>
        protected Field GetField() => Database.GetDatabase("master").GetItem(ItemID)?.Fields[FieldID];

        /// <summary>
        /// Formats the text as it stands, whereas Sitecore's GetText translates it first.
        /// </summary>
        protected string GetText(string text, params string[] arguments) => string.Format(text, arguments);

        protected ValidatorResult GetFailedResult(ValidatorResult result) => result;
    }
}
