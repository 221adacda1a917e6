using System;
using System.Collections.Generic;

namespace Welvidex.AIAssistant.Core.API
{
    /// <summary>
    /// Represents an AI agent with specific capabilities and instructions
    /// </summary>
    public class WelvidexAgent
    {
        private string _name;
        private string _instructions;
        private List<WelvidexAITool> _tools = new List<WelvidexAITool>();

        /// <summary>
        /// Gets the name of the agent
        /// </summary>
        public string Name => _name;

        /// <summary>
        /// Gets the instructions for the agent
        /// </summary>
        public string Instructions => _instructions;

        /// <summary>
        /// Gets the tools associated with this agent
        /// </summary>
        public IReadOnlyList<WelvidexAITool> Tools => _tools;

        /// <summary>
        /// Constructor without tools
        /// </summary>
        /// <param name="name">Name of the agent</param>
        /// <param name="instructions">System instructions for the agent</param>
        public WelvidexAgent(string name, string instructions)
        {
            _name = name;
            _instructions = instructions ?? throw new ArgumentNullException(nameof(instructions));
        }

        /// <summary>
        /// Constructor with tools
        /// </summary>
        /// <param name="name">Name of the agent</param>
        /// <param name="instructions">System instructions for the agent</param>
        /// <param name="tools">Tools available to this agent</param>
        public WelvidexAgent(string name, string instructions, List<WelvidexAITool> tools)
        {
            _name = name;
            _instructions = instructions ?? throw new ArgumentNullException(nameof(instructions));
            _tools = tools ?? throw new ArgumentNullException(nameof(tools));
        }

        /// <summary>
        /// Adds a tool to the agent
        /// </summary>
        /// <param name="tool">Tool to add</param>
        public void AddTool(WelvidexAITool tool)
        {
            if (tool == null)
            {
                throw new ArgumentNullException(nameof(tool));
            }
            _tools.Add(tool);
        }
    }
}
