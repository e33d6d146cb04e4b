/*
 * Serves as both an interactive test form and a command-line tool that installs, removes and
 * configures .NET assemblies as COM+ applications or COM interop registrations, passing all such
 * work to RegComPlusLib. Main chooses the mode from the argument count: none opens the form,
 * exactly one runs the RegParams path, and two or more are parsed as switches by
 * processCommandLine. Both non-interactive paths turn on the static XIN.Log, report their outcome
 * through Environment.ExitCode and close the log stream in a finally block. In the form, each
 * button reads the DLL path, application name or credential text boxes and calls one library
 * method, with log output shown in tbResults.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.IO;
using System.Reflection;
using Obrefen.CWW.CWWLib;

namespace RegComPlus
{
    /// <summary>
    /// Summary description for Form1.
    /// </summary>
    public class Form1 : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Button RegPH;
        private System.Windows.Forms.Button UnRegPH;

        /// <summary>
        /// Fixed DLL path used only by RemComp_Click; it is not taken from tbDLLLocation.
        /// </summary>
        string IPHLocation = @"C:\Documents and Settings\jsmith\My Documents\Visual Studio Projects\RegComPlus\ObrefenServiceTestComponent\bin\Debug\ObrefenServiceTestComponent.dll";
        private System.Windows.Forms.Button RemComp;
        private System.Windows.Forms.Button RunCommand;
        private System.Windows.Forms.TextBox textBox2;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button btnListAssemblies;
        private System.Windows.Forms.TextBox tbResults;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tbDLLLocation;
        private System.Windows.Forms.TextBox tbAppName;
        private System.Windows.Forms.Button btnInstallLegacy;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btnGetAppName;
        private System.Windows.Forms.TextBox tbUser;
        private System.Windows.Forms.Label lblUserName;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox tbPassword;
        private System.Windows.Forms.Button btnSetIdentity;
        private System.Windows.Forms.Button btnRemoveAll;
        private System.Windows.Forms.Button btnTestRegistryParmPass;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Button btnRegisterComInterop;
        private System.Windows.Forms.Button btnTestIdentity;
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Log output is routed to tbResults so library calls made from the buttons show their
        /// messages in the form; InitializeComponent must run first or tbResults is still null when
        /// it is assigned.
        /// </summary>
        public Form1()
        {
            //
            // Required for Windows Form Designer support
            //

            InitializeComponent();

            // Initialize Log
            XIN.Log.LogTextBox = tbResults;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.RegPH = new System.Windows.Forms.Button();
            this.UnRegPH = new System.Windows.Forms.Button();
            this.RemComp = new System.Windows.Forms.Button();
            this.RunCommand = new System.Windows.Forms.Button();
            this.tbDLLLocation = new System.Windows.Forms.TextBox();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.tbResults = new System.Windows.Forms.TextBox();
            this.btnListAssemblies = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.tbAppName = new System.Windows.Forms.TextBox();
            this.btnInstallLegacy = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.btnGetAppName = new System.Windows.Forms.Button();
            this.tbUser = new System.Windows.Forms.TextBox();
            this.lblUserName = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.tbPassword = new System.Windows.Forms.TextBox();
            this.btnSetIdentity = new System.Windows.Forms.Button();
            this.btnRemoveAll = new System.Windows.Forms.Button();
            this.btnTestRegistryParmPass = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.btnRegisterComInterop = new System.Windows.Forms.Button();
            this.btnTestIdentity = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // RegPH
            // 
            this.RegPH.Location = new System.Drawing.Point(8, 48);
            this.RegPH.Name = "RegPH";
            this.RegPH.Size = new System.Drawing.Size(176, 24);
            this.RegPH.TabIndex = 0;
            this.RegPH.Text = "Install .Net Assembly to Com+";
            this.RegPH.Click += new System.EventHandler(this.RegPH_Click);
            // 
            // UnRegPH
            // 
            this.UnRegPH.Location = new System.Drawing.Point(192, 48);
            this.UnRegPH.Name = "UnRegPH";
            this.UnRegPH.Size = new System.Drawing.Size(200, 24);
            this.UnRegPH.TabIndex = 1;
            this.UnRegPH.Text = "UnInstall .Net Assembly From Com+";
            this.UnRegPH.Click += new System.EventHandler(this.UnRegPH_Click);
            // 
            // RemComp
            // 
            this.RemComp.Location = new System.Drawing.Point(160, 184);
            this.RemComp.Name = "RemComp";
            this.RemComp.Size = new System.Drawing.Size(88, 24);
            this.RemComp.TabIndex = 2;
            this.RemComp.Text = "RemComp";
            this.RemComp.Click += new System.EventHandler(this.RemComp_Click);
            // 
            // RunCommand
            // 
            this.RunCommand.Location = new System.Drawing.Point(400, 216);
            this.RunCommand.Name = "RunCommand";
            this.RunCommand.Size = new System.Drawing.Size(152, 24);
            this.RunCommand.TabIndex = 3;
            this.RunCommand.Text = "RunCommand";
            this.RunCommand.Click += new System.EventHandler(this.RunCommand_Click);
            // 
            // tbDLLLocation
            // 
            this.tbDLLLocation.AllowDrop = true;
            this.tbDLLLocation.Location = new System.Drawing.Point(8, 24);
            this.tbDLLLocation.Name = "tbDLLLocation";
            this.tbDLLLocation.Size = new System.Drawing.Size(544, 20);
            this.tbDLLLocation.TabIndex = 4;
            this.tbDLLLocation.Text = "Parm1 pathfile  (DLL|cfg)";
            this.tbDLLLocation.DragDrop += new System.Windows.Forms.DragEventHandler(this.tbDLLLocation_DragDrop);
            this.tbDLLLocation.DragEnter += new System.Windows.Forms.DragEventHandler(this.tbDLLLocation_DragEnter);
            // 
            // textBox2
            // 
            this.textBox2.Location = new System.Drawing.Point(8, 216);
            this.textBox2.Name = "textBox2";
            this.textBox2.Size = new System.Drawing.Size(384, 20);
            this.textBox2.TabIndex = 5;
            this.textBox2.Text = "Parm2 [-u|-i|-retain]";
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(8, 184);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(144, 24);
            this.button1.TabIndex = 6;
            this.button1.Text = "button1";
            this.button1.Click += new System.EventHandler(this.button1_Click_1);
            // 
            // tbResults
            // 
            this.tbResults.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)); 
            this.tbResults.Location = new System.Drawing.Point(8, 272);
            this.tbResults.Multiline = true;
            this.tbResults.Name = "tbResults";
            this.tbResults.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.tbResults.Size = new System.Drawing.Size(856, 216);
            this.tbResults.TabIndex = 7;
            this.tbResults.Text = "tbResults";
            // 
            // btnListAssemblies
            // 
            this.btnListAssemblies.Location = new System.Drawing.Point(8, 240);
            this.btnListAssemblies.Name = "btnListAssemblies";
            this.btnListAssemblies.Size = new System.Drawing.Size(144, 24);
            this.btnListAssemblies.TabIndex = 8;
            this.btnListAssemblies.Text = "List Load Assemblies";
            this.btnListAssemblies.Click += new System.EventHandler(this.btnListAssemblies_Click);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 16);
            this.label1.TabIndex = 9;
            this.label1.Text = "Location of DLL";
            // 
            // tbAppName
            // 
            this.tbAppName.Location = new System.Drawing.Point(315, 80);
            this.tbAppName.Name = "tbAppName";
            this.tbAppName.Size = new System.Drawing.Size(229, 20);
            this.tbAppName.TabIndex = 10;
            // 
            // btnInstallLegacy
            // 
            this.btnInstallLegacy.Location = new System.Drawing.Point(8, 80);
            this.btnInstallLegacy.Name = "btnInstallLegacy";
            this.btnInstallLegacy.Size = new System.Drawing.Size(176, 23);
            this.btnInstallLegacy.TabIndex = 11;
            this.btnInstallLegacy.Text = "Install Legacy DLL";
            this.btnInstallLegacy.Click += new System.EventHandler(this.btnInstallLegacy_Click);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(199, 84);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(112, 16);
            this.label2.TabIndex = 12;
            this.label2.Text = "Name of Application:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // btnGetAppName
            // 
            this.btnGetAppName.Location = new System.Drawing.Point(400, 48);
            this.btnGetAppName.Name = "btnGetAppName";
            this.btnGetAppName.Size = new System.Drawing.Size(152, 23);
            this.btnGetAppName.TabIndex = 13;
            this.btnGetAppName.Text = "Get App Name from DLL";
            this.btnGetAppName.Click += new System.EventHandler(this.btnGetAppName_Click);
            // 
            // tbUser
            // 
            this.tbUser.Location = new System.Drawing.Point(77, 112);
            this.tbUser.Name = "tbUser";
            this.tbUser.Size = new System.Drawing.Size(160, 20);
            this.tbUser.TabIndex = 14;
            // 
            // lblUserName
            // 
            this.lblUserName.Location = new System.Drawing.Point(8, 114);
            this.lblUserName.Name = "lblUserName";
            this.lblUserName.Size = new System.Drawing.Size(64, 16);
            this.lblUserName.TabIndex = 15;
            this.lblUserName.Text = "User Name:";
            this.lblUserName.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(246, 114);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(64, 16);
            this.label3.TabIndex = 17;
            this.label3.Text = "Password:";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tbPassword
            // 
            this.tbPassword.Location = new System.Drawing.Point(315, 112);
            this.tbPassword.Name = "tbPassword";
            this.tbPassword.Size = new System.Drawing.Size(160, 20);
            this.tbPassword.TabIndex = 16;
            // 
            // btnSetIdentity
            // 
            this.btnSetIdentity.Location = new System.Drawing.Point(483, 111);
            this.btnSetIdentity.Name = "btnSetIdentity";
            this.btnSetIdentity.Size = new System.Drawing.Size(77, 24);
            this.btnSetIdentity.TabIndex = 18;
            this.btnSetIdentity.Text = "Set Identity";
            this.btnSetIdentity.Click += new System.EventHandler(this.btnSetIdentity_Click);
            // 
            // btnRemoveAll
            // 
            this.btnRemoveAll.Location = new System.Drawing.Point(8, 144);
            this.btnRemoveAll.Name = "btnRemoveAll";
            this.btnRemoveAll.Size = new System.Drawing.Size(248, 24);
            this.btnRemoveAll.TabIndex = 19;
            this.btnRemoveAll.Text = "Remove Remaining Components (Legacy)";
            this.btnRemoveAll.Click += new System.EventHandler(this.btnRemoveAll_Click);
            // 
            // btnTestRegistryParmPass
            // 
            this.btnTestRegistryParmPass.Location = new System.Drawing.Point(688, 24);
            this.btnTestRegistryParmPass.Name = "btnTestRegistryParmPass";
            this.btnTestRegistryParmPass.Size = new System.Drawing.Size(136, 32);
            this.btnTestRegistryParmPass.TabIndex = 20;
            this.btnTestRegistryParmPass.Text = "TestRegistryParmPass";
            this.btnTestRegistryParmPass.Click += new System.EventHandler(this.btnTestRegistryParmPass_Click);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(688, 72);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(136, 32);
            this.button2.TabIndex = 21;
            this.button2.Text = "Test Crypto";
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // btnRegisterComInterop
            // 
            this.btnRegisterComInterop.Location = new System.Drawing.Point(487, 142);
            this.btnRegisterComInterop.Name = "btnRegisterComInterop";
            this.btnRegisterComInterop.Size = new System.Drawing.Size(143, 25);
            this.btnRegisterComInterop.TabIndex = 22;
            this.btnRegisterComInterop.Text = "RegisterComInterop";
            this.btnRegisterComInterop.UseVisualStyleBackColor = true;
            this.btnRegisterComInterop.Click += new System.EventHandler(this.btnRegisterComInterop_Click);
            // 
            // btnTestIdentity
            // 
            this.btnTestIdentity.Location = new System.Drawing.Point(566, 111);
            this.btnTestIdentity.Name = "btnTestIdentity";
            this.btnTestIdentity.Size = new System.Drawing.Size(84, 24);
            this.btnTestIdentity.TabIndex = 23;
            this.btnTestIdentity.Text = "Test Identity";
            this.btnTestIdentity.Click += new System.EventHandler(this.btnTestIdentity_Click);
            // 
            // Form1
            // 
            this.AllowDrop = true;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(872, 494);
            this.Controls.Add(this.btnTestIdentity);
            this.Controls.Add(this.btnRegisterComInterop);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.btnTestRegistryParmPass);
            this.Controls.Add(this.btnRemoveAll);
            this.Controls.Add(this.btnSetIdentity);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.tbPassword);
            this.Controls.Add(this.lblUserName);
            this.Controls.Add(this.tbUser);
            this.Controls.Add(this.btnGetAppName);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btnInstallLegacy);
            this.Controls.Add(this.tbAppName);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnListAssemblies);
            this.Controls.Add(this.tbResults);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.textBox2);
            this.Controls.Add(this.tbDLLLocation);
            this.Controls.Add(this.RunCommand);
            this.Controls.Add(this.RemComp);
            this.Controls.Add(this.UnRegPH);
            this.Controls.Add(this.RegPH);
            this.Name = "Form1";
            this.Text = "Form1";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// The main entry point for the application.
        /// </summary>

        [STAThread]
        static void Main(string[] args) 
        {

            try
            {
                // No arguments opens the form; Run blocks until the form is closed.
                if (args.Length == 0)
                {
                    Form1 mainForm = new Form1();
                    Application.Run(mainForm);
                    mainForm.Close();

                }
                else if (args.Length == 1)
                {
                    try
                    {
                        // The single argument's value is never read, so any one argument, even a
                        // switch such as /register, sends control here instead of to
                        // processCommandLine, and the parameters come from what RegParams.Read
                        // returns for the names XRegComplus and RegParams.
                        RegParams regParams = (RegParams)(new RegParams()).Read(@"XRegComplus", @"RegParams");
                        ProcessRegParams(regParams);
                    }
                    catch
                    {
                        // A failure here gives exit code 1; ProcessRegParams catches only what is
                        // thrown inside its own try, so this mostly covers Read and the setup
                        // lines before that try.
                        Environment.ExitCode = 1;
                    }
                }
                else
                {
                    // Two or more arguments are treated as /name:value switches.
                    processCommandLine(args);
                }
            }
            catch (Exception z)
            {
                // Last-resort catch: only the message is logged and the exit code is left as it
                // was.
                XIN.Log.Output("Main Error: " + z.Message);
            }
        }

        /// <summary>
        /// Only TestIdentity is acted on; any other CommandType just logs the header and closes the
        /// log, leaving the exit code unchanged. Exit codes are 0 when the credentials pass, 3 when
        /// they fail, and 4 on an exception only if ThrowException is set.
        /// </summary>
        public static void ProcessRegParams(RegParams pvRegParams)
        {
            // Initialize Log
            XIN.Log.LogEnabled = true;
            // The log target comes from the parameters; this line and the RegComPlusLib
            // construction sit outside the try, so their failures reach Main's catch and give exit
            // code 1.
            XIN.Log.Filename = pvRegParams.LogFileLocation;
            XIN.Log.Output(@"[processRegParams]");
            RegComPlusLib rc = new RegComPlusLib();
            try
            {
                
                
                if (pvRegParams.CommandType == XRegComPlusExtension.CommandTypeEnum.TestIdentity)
                {
                    bool ret = rc.TestIdentity(pvRegParams.UserName,pvRegParams.Password);
                    if (ret)
                    {
                        Environment.ExitCode = 0;
                    }
                    else
                    {
                        Environment.ExitCode = 3;
                    }
                    return;
                    
                }

            }
            catch (Exception z)
            {
                // Logging errors are swallowed so a failing log cannot stop the DisplayException
                // and ThrowException handling below.
                try
                {
                    XIN.Log.OutputError("processRegParams[exception]:" + z.Message);
                }
                catch
                {
                }
                if (pvRegParams.DisplayException)
                {
                    MessageBox.Show(z.Message, "XRegComPlus");
                }
                if (pvRegParams.ThrowException)
                {
                    Environment.ExitCode = 4;
                }
                
            }
            finally
            {
                //Close Log file
                try
                {
                    // Closed in finally so the log file is released on success, on the early
                    // return and on exception alike.
                    XIN.Log.CloseStream();
                    
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Parses switches in any order and case, then runs each action whose inputs are present in
        /// a fixed order: get service name, non-legacy register, unregister by assembly, unregister
        /// by application name, legacy register, set identity. More than one can run in one call;
        /// for example /unregister /assembly:a.dll /applicationname:App both uninstalls the
        /// assembly and removes all components of App. A completed run sets exit code 0, while an
        /// exception sets 1 only when /throwexception was given and otherwise leaves the code
        /// unchanged.
        /// </summary>
        public static void processCommandLine(string [] args)
        {

            // Process commandline arguments
            string logFilePath = "";
            string returnParamId = "";
            string returnParamLocation = "";
            
            string assemblyPath = "";
            string identity = "";
            string password = "";
            string encrypt = "";
            string action = "";
            bool legacy = false;
            string applicationname = "";
            bool encPassword = false;
            bool throwException = false;
            bool displayException = false;
            bool comOnly = false;
            bool keepApplication = false;


            try
            {
                
                for (int i = 0; i < args.Length; i++)
                {

                    // Each argument is tested against every switch, so a later occurrence of a
                    // switch overwrites an earlier one. Values cut with ToLower().Replace come out
                    // lowercased, so the log path, return parameter id and location and the
                    // assembly path lose their case, while application name, identity and
                    // passwords are cut with Substring and keep it. Quote characters are stripped
                    // from every value.
                    if (args[i].ToLower().StartsWith("/logfilepath:"))
                    {
                        logFilePath = args[i].ToLower().Replace("/logfilepath:", "").Replace("\"", "").Replace("'", "");
                        // The log file takes effect inside the loop, so later switches such as
                        // /cominteroponly already log to it.
                        XIN.Log.HTMLHeader=" ";
                        XIN.Log.Filename = logFilePath;                        
                        XIN.Log.LogEnabled = true;
                    }
                    if (args[i].ToLower().StartsWith("/retparmid:"))
                    {
                        returnParamId= args[i].ToLower() .Replace("/retparmid:", "").Replace("\"", "").Replace("'", "");
                    }
                    if (args[i].ToLower().StartsWith("/applicationname:"))
                    {
                        applicationname = args[i].Substring("/applicationname:".Length).Replace("\"", "").Replace("'", "");
                    }

                    if (args[i].ToLower().StartsWith("/assembly:"))
                    {
                        assemblyPath = args[i].ToLower().Replace("/assembly:", "").Replace("\"", "").Replace("'", "");
                    }
                    if (args[i].ToLower().StartsWith("/retparlocation:"))
                    {
                        returnParamLocation = args[i].ToLower().Replace("/retparlocation:", "").Replace("\"", "").Replace("'", "");
                    }
                    

                    // /registryexception and /displayexception set the same flag.
                    if (args[i].ToLower().StartsWith("/registryexception"))
                    {
                        displayException = true;
                    }
                    if (args[i].ToLower().StartsWith("/displayexception"))
                    {
                        displayException = true;
                    }
                    if (args[i].ToLower().StartsWith("/throwexception"))
                    {
                        throwException = true;
                    }
                    if (args[i].ToLower().StartsWith("/keepapplication"))
                    {
                        keepApplication = true;
                    }
                    if (args[i].ToLower().StartsWith("/legacy"))
                    {
                        legacy = true;
                    }
                    // StartsWith keeps /register and /unregister apart because neither is a prefix
                    // of the other, nor does /registryexception match /register; with several
                    // action switches the last one given wins.
                    if (args[i].ToLower().StartsWith("/register"))
                    {
                        action = "register";
                    }
                    if (args[i].ToLower().StartsWith("/unregister"))
                    {
                        action = "unregister";
                    }
                    if (args[i].ToLower().StartsWith("/getservicename"))
                    {
                        action = "getservicename";

                    }

                    if (args[i].ToLower().StartsWith("/identity:"))
                    {
                        identity = args[i].Substring("/identity:".Length).Replace("\"", "").Replace("'", "");
                    }
                    // /password: and /encpassword: share one flag, so whichever comes last decides
                    // which of the two values SetApplicationIdentity receives.
                    if (args[i].ToLower().StartsWith("/password:"))
                    {
                        encPassword= false;
                        password = args[i].Substring("/password:".Length).Replace("\"", "").Replace("'", "");
                    }
                    if (args[i].ToLower().StartsWith("/encpassword:"))
                    {
                        encPassword= true;
                        encrypt = args[i].Substring("/encpassword:".Length).Replace("\"", "").Replace("'", "");
                    }
                    if (args[i].ToLower().StartsWith("/cominteroponly"))
                    {
                        comOnly = true;
                        XIN.Log.Output("comOnly=" + comOnly.ToString());
                    }
                }
                // Arguments are logged only after parsing, so a /logfilepath anywhere in the list
                // is already in effect for these lines. Password values are masked as below.
                for (int i = 0; i < args.Length; i++)
                {
                    // The switch name is kept through the first colon and the rest masked, so
                    // /password:abc is logged as /password:********.
                    bool isPassword = args[i].ToLower().StartsWith("/password:") || args[i].ToLower().StartsWith("/encpassword:");
                    XIN.Log.Output("args["+i.ToString()+"]="+(isPassword ? args[i].Substring(0, args[i].IndexOf(':') + 1) + "********" : args[i]));
                }
                // Needs a return id and an assembly path; the result goes to WriteParam, which
                // uses a key under SOFTWARE\Obrefen named after the assembly containing WriteParam
                // when /retparlocation was not given.
                if (action == "getservicename" && returnParamId.Length != 0 && assemblyPath.Length != 0)
                {

                    XIN.Log.Output("getservicename");
                    RegComPlusLib rc = new RegComPlusLib();
                    string serviceName = rc.GetServiceName(assemblyPath);
                    XIN.Log.Output("servicename=" + serviceName);

                    Support.ProcessParams.WriteParam(returnParamLocation, returnParamId, serviceName);
                }

                // Non-legacy registration: /cominteroponly switches from a COM+ install to a COM
                // interop registration of the same assembly.
                if (action == "register" && assemblyPath.Length != 0 && legacy == false)
                {
                    if (!comOnly)
                    {
                        XIN.Log.Output("Install COM+ Component");
                        XIN.Log.Output("assembly=" + assemblyPath);
                        RegComPlusLib rc = new RegComPlusLib();
                        rc.InstallApplication(assemblyPath);
                    }
                    else
                    {
                        XIN.Log.Output("Install ComInterop");
                        XIN.Log.Output("assembly=" + assemblyPath);
                        RegComPlusLib rc = new RegComPlusLib();
                        rc.RegisterComInterop(assemblyPath);
                    }
                    
                }
                // Unregistration by assembly ignores /legacy and runs for any assembly path.
                if (action == "unregister" && assemblyPath.Length != 0 )
                {
                    if (!comOnly)
                    {
                        XIN.Log.Output("UnInstall COM+ component");
                        XIN.Log.Output("assembly=" + assemblyPath);
                        RegComPlusLib rc = new RegComPlusLib();
                        rc.UnInstallApplication(assemblyPath);
                    }
                    else
                    {
                        XIN.Log.Output("UnInstall ComInterop");
                        XIN.Log.Output("assembly=" + assemblyPath);
                        RegComPlusLib rc = new RegComPlusLib();
                        rc.UnRegisterComInterop(assemblyPath);
                    }
                    
                }

                // Independent of the block above, so an application name alone is enough to remove
                // all components of that COM+ application.
                if (action == "unregister" && applicationname.Length != 0)
                {
                    XIN.Log.Output("UnInstall Application");
                    XIN.Log.Output("applicationname=" + applicationname);
                    RegComPlusLib rc = new RegComPlusLib();
                    rc.RemoveAllComponents(applicationname);
                }
                // Legacy registration needs /legacy, an assembly path and an application name;
                // with /legacy but no name nothing is registered, yet the run still logs success
                // and exits with 0.
                if (action == "register" && assemblyPath.Length != 0)
                {
                    if (legacy == true && applicationname.Length != 0)
                    {
     
                        XIN.Log.Output("InstallLegacyApplication");
                        XIN.Log.Output("assembly=" + assemblyPath);
                        XIN.Log.Output("applicationname=" + applicationname);
                        RegComPlusLib rc = new RegComPlusLib();
                        rc.InstallLegacyApplication(assemblyPath, applicationname);
                    }
                }

                // Runs whenever an identity and an application name are given, with or without an
                // action, and after the installs above so an application can be created and
                // configured in one call. An /encpassword value is decrypted with Crypt2 before
                // use.
                if (identity.Length != 0 && applicationname.Length != 0)
                {
                    XIN.Log.Output("Set Identity Enc");
                    XIN.Log.Output("identity=" + identity);
                    XIN.Log.Output("encpassword=" + (encrypt.Length != 0 ? "********" : ""));
                    XIN.Log.Output("applicationname=" + applicationname);

                    RegComPlusLib rc = new RegComPlusLib();
                    if (encPassword)
                    {
                        rc.SetApplicationIdentity(applicationname, identity, Crypt2.decryptString(encrypt));
                    }
                    else
                    {
                        rc.SetApplicationIdentity(applicationname, identity, password);
                    }
                }



                // This summary is reached only when every step above succeeded; an exception jumps
                // straight to the catch.
                XIN.Log.Output("action=" + action);
                XIN.Log.Output("encpassword=" + (encrypt.Length != 0 ? "********" : ""));
                XIN.Log.Output("assembly=" + assemblyPath);
                XIN.Log.Output("legacy=" + legacy.ToString());
                XIN.Log.Output("applicationname=" + applicationname);
                XIN.Log.Output("Command Processed Succesfully");

                Environment.ExitCode = 0;
            }
            catch (Exception z)
            {
                try
                {
                    XIN.Log.OutputError("processCommandLine[exception]:" + z.Message);
                }
                catch
                {
                }
                // MessageBox.Show is modal and waits for the user, so /displayexception suits
                // interactive runs only.
                if (displayException)
                {
                    MessageBox.Show(z.Message, "XRegComPlus");
                }
                if (throwException)
                {
                    Environment.ExitCode = 1;
                }
            }
            finally
            {
                //Close Log file
                try
                {
                    XIN.Log.CloseStream();

                }
                catch
                {
                }
            }



        }

        /// <summary>
        /// Maps the command text to an action case-insensitively: -i installs, -u uninstalls and
        /// -retain removes the component at pvFilePath; any other text does nothing after logging
        /// the inputs.
        /// </summary>
        public static void processComponent(string pvFilePath, string pvCommand)
        {
            XIN.Log.Output("[processComponent]");

            XIN.Log.Output("pvFilePath=" + pvFilePath);
            XIN.Log.Output("pvCommand=" + pvCommand);
            if (pvCommand.ToLower() == "-i")
            {
                RegComPlusLib rc = new RegComPlusLib();
                rc.InstallApplication(pvFilePath);
                rc = null;
                GC.Collect();
            }
            else if (pvCommand.ToLower() == "-u")
            {
                RegComPlusLib rc = new RegComPlusLib();
                rc.UnInstallApplication(pvFilePath);
                rc = null;
                GC.Collect();
            }
            else if (pvCommand.ToLower() == "-retain")
            {
                RegComPlusLib rc = new RegComPlusLib();
                rc.RemoveComponent(pvFilePath);
                rc = null;
                GC.Collect();
            }
        }
        #region MyCode
        
        /// <summary>
        /// Passes the two Parm text boxes to processComponent, so the command box must hold -i, -u
        /// or -retain to have any effect.
        /// </summary>
        private void RunCommand_Click(object sender, System.EventArgs e)
        {
            processComponent(tbDLLLocation.Text, textBox2.Text);
        }

        private void RegPH_Click(object sender, System.EventArgs e)
        {
            RegComPlusLib rc = new RegComPlusLib();
            rc.InstallApplication(this.tbDLLLocation.Text);            
        }


        private void UnRegPH_Click(object sender, System.EventArgs e)
        {
            RegComPlusLib rc = new RegComPlusLib();
            rc.UnInstallApplication(this.tbDLLLocation.Text);
            rc = null;
            GC.Collect();
        }

        /// <summary>
        /// Removes the component at IPHLocation, then tries to delete the file at
        /// GLOBAL.RegComPlus_Location; a failed delete is only logged.
        /// </summary>
        private void RemComp_Click(object sender, System.EventArgs e)
        {
            AppDomain.CurrentDomain.SetShadowCopyFiles();
            RegComPlusLib rc = new RegComPlusLib();
            rc.RemoveComponent(IPHLocation);

            rc = null;
            GC.Collect();

            try
            {
                XIN.Log.Output("System.IO.File.Delete(placeHolderDLL);");

                System.IO.File.Delete(GLOBAL.RegComPlus_Location);
            }
            catch
            {
                XIN.Log.Output("Error System.IO.File.Delete(placeHolderDLL);");

            }
        }



        private void button1_Click_1(object sender, System.EventArgs e)
        {
            COMAdmin.COMAdminCatalogClass cac = new COMAdmin.COMAdminCatalogClass();

            cac.InstallApplication("", "",2,"ee","dd","d");
        }

        /// <summary>
        /// Appends to tbResults rather than replacing it, one line per assembly loaded in the
        /// current AppDomain with its location and full name.
        /// </summary>
        private void btnListAssemblies_Click(object sender, System.EventArgs e)
        {
            tbResults.Text += Environment.NewLine;
            tbResults.Text += "---------------------------------------------" + Environment.NewLine;
            Assembly[] list;
            list= System.AppDomain.CurrentDomain.GetAssemblies();
            for (int i = 0; i < list.Length; i++)
            {
                tbResults.Text += list[i].Location +"    "+ list[i].FullName+Environment.NewLine;
            }

        }

        /// <summary>
        /// Fills tbAppName from the DLL named in tbDLLLocation, ready for Install Legacy, Set
        /// Identity and Remove All, which all read that box.
        /// </summary>
        private void btnGetAppName_Click(object sender, System.EventArgs e)
        {
            RegComPlusLib rc = new RegComPlusLib();
            this.tbAppName.Text = rc.GetServiceName(this.tbDLLLocation.Text);

        }

        private void btnInstallLegacy_Click(object sender, System.EventArgs e)
        {
            RegComPlusLib rc = new RegComPlusLib();
            rc.InstallLegacyApplication(this.tbDLLLocation.Text, this.tbAppName.Text);

        }

        private void tbDLLLocation_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            e.Data.GetFormats();
            // "FileNameW" holds an array of dropped paths (under Mono the first path alone), and
            // only the first is used. A drag without file names makes the cast throw.
            object data=e.Data.GetData("FileNameW");
            string fileName = data as string ?? (string)((object [])data)[0];
            this.tbDLLLocation.Text = fileName;


        }

        /// <summary>
        /// Same lookup as DragDrop with the name left unused; for a drag without file names the
        /// cast throws before Effect is set, so only file drags are shown as Copy.
        /// </summary>
        private void tbDLLLocation_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            e.Data.GetFormats();
            object data=e.Data.GetData("FileNameW");
            string fileName = data as string ?? (string)((object [])data)[0];
            e.Effect = System.Windows.Forms.DragDropEffects.Copy;
        }

        private void btnSetIdentity_Click(object sender, System.EventArgs e)
        {
            RegComPlusLib rc = new RegComPlusLib();
            rc.SetApplicationIdentity(this.tbAppName.Text, this.tbUser.Text, this.tbPassword.Text);
        }

        private void btnRemoveAll_Click(object sender, System.EventArgs e)
        {
            RegComPlusLib rc = new RegComPlusLib();
            rc.RemoveAllComponents(this.tbAppName.Text);
        }

        private void Form1_Load(object sender, System.EventArgs e)
        {

        }

        private void btnTestRegistryParmPass_Click(object sender, System.EventArgs e)
        {
            Support.ProcessParams.WriteParam(@"SOFTWARE\OBREFEN\TEST","123123","asdasdasd");
            Support.ProcessParams.ReadParamString(@"SOFTWARE\OBREFEN\TEST","123123");
            Support.ProcessParams.WriteParam(@"SOFTWARE\OBREFEN\TEST","123123","asdasdasd");
            Support.ProcessParams.WriteParam(@"SOFTWARE\OBREFEN\TEST","1231234","asdasdasd");
            Support.ProcessParams.ReadParamString(@"SOFTWARE\OBREFEN\TEST","123123");

        }

        private void button2_Click(object sender, System.EventArgs e)
        {
            string s;
            s=Crypt2.encryptString("password");
            Crypt2.decryptString(s);
        }

        private void btnRegisterComInterop_Click(object sender, System.EventArgs e)
        {
            RegComPlusLib rc = new RegComPlusLib();
            rc.RegisterComInterop(this.tbDLLLocation.Text);
        }

        /// <summary>
        /// Shows True or False from TestIdentity, the same check that ProcessRegParams maps to exit
        /// code 0 or 3.
        /// </summary>
        private void btnTestIdentity_Click(object sender, System.EventArgs e)
        {
            tbResults.Text = "";
            RegComPlusLib rc = new RegComPlusLib();
            tbResults.Text=rc.TestIdentity(tbUser.Text, tbPassword.Text).ToString();
        }
        #endregion MyCode

    }
}
