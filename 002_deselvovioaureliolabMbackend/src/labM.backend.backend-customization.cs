/*
 * Entry point for the backend process. Main builds a Program, and go attaches a coloured console
 * appender to the log4net root logger by hand. It then calls the inherited Start with either a
 * console or a service action. The startup override loads the Spring context and keeps its
 * "instance" object for the Instance property. It also exposes the "managementService" object over
 * TCP remoting before the base startup runs, and shutdown disposes the context.
 * MessageProcessorFactory creates a MessageProcessor for each connection.
 */
using System;
using System.Runtime.CompilerServices;
using de.selvovio.aurelio.core;
using de.selvovio.aurelio.core.connectivity;
using de.selvovio.aurelio.core.mapping;
using de.selvovio.aurelio.core.util;
using System.ServiceProcess;
using de.selvovio.aurelio.core.windows.service;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting;
using de.selvovio.aurelio.core.management;
using de.selvovio.aurelio.labM.backend.Properties;
using Spring.Context.Support;
using Spring.Context;
using System.Security.Policy;
using log4net.Config;
using log4net.Appender;
using log4net.Core;

namespace de.selvovio.aurelio.labM.backend
{
    class Program : de.selvovio.aurelio.core.Main
    {
        private de.selvovio.aurelio.core.Instance _instance;
        private IApplicationContext applicationContext;

        static void Main(String[] args)
        {
            Program program = new Program();
            program.go(args);
        }

        public void go(String[] args)
        {
            log4net.Appender.ManagedColoredConsoleAppender appender = new ManagedColoredConsoleAppender()
            {
                Name = "Console",
                Layout = new log4net.Layout.PatternLayout("%date{HH:mm:ss,fff}  %m%n")
            };
            // Only the Error level gets a colour mapping here, so the appender prints Error in
            // dark blue on red.
            appender.AddMapping(new ManagedColoredConsoleAppender.LevelColors() { Level = Level.Error, ForeColor = ConsoleColor.DarkBlue, BackColor = ConsoleColor.Red });
            // ActivateOptions must run after the layout and mappings are set, or the appender does
            // not use them.
            appender.ActivateOptions();

            var hierarchy = (log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository();

            var root = hierarchy.Root;
            root.AddAppender(appender);

            // No log4net configurator is called, so the repository is marked configured by hand to
            // make the manually attached root appender take effect.
            root.Repository.Configured = true;
            // UserInteractive is true when launched from a desktop or console session and false
            // when started by the service control manager.
            if (System.Environment.UserInteractive)
            {
                Start(args, ServiceAction.Console);
            }
            else
            {
                Start(args, ServiceAction.Service);
            }
        }

        public override de.selvovio.aurelio.core.Instance Instance
        {
            get
            {
                return _instance;
            }
        }

        protected override void startup()
        {
            applicationContext = new XmlApplicationContext("etc\\spring.xml");
            // _instance must be set before base.startup, because the Instance getter returns it
            // and stays null until this line runs.
            _instance = (de.selvovio.aurelio.core.Instance)applicationContext.GetObject("instance");

            // Make TCP port open
            ChannelServices.RegisterChannel(new TcpChannel(Settings.Default.TcpRemotingPort), false);
            // The TCP channel has to be registered first, so the marshalled object is reachable on
            // the configured port under the URI "ManagementService".
            RemotingServices.Marshal((ManagementService)applicationContext.GetObject("managementService"), "ManagementService");

            base.startup();
        }

        protected override void shutdown()
        {
            // The null check covers a shutdown that runs before startup has created the context.
            if (applicationContext != null) applicationContext.Dispose();
            base.shutdown();
        }
    }

    public class MessageProcessorFactory : de.selvovio.aurelio.core.MessageProcessorFactory
    {
        /// <summary>
        /// Each call builds a new processor bound to the given connection, mapping information and
        /// service container.
        /// </summary>
        public de.selvovio.aurelio.core.util.MessageProcessor createMessageProcessor(BaseConnection connection, MappingInformation mappingInformation, ServiceContainer serviceContainer)
        {
            return new MessageProcessor(connection, mappingInformation, serviceContainer);
        }
    }
}
