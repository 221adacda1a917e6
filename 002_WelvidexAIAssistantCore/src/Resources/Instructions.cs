/*
 * Holds the system prompts for a multi-agent assistant: a coordinator that routes work, research,
 * orchestrator, action, planning and verification workers, and prompts for extracting user facts
 * and summarizing conversations. Most prompts are fixed strings built once when the type is
 * initialized, with the executing assembly's name inserted where the prompt names the application.
 * Two builder methods insert a caller-supplied list of (Name, Description) skill pairs into the
 * coordinator and orchestrator prompts. Each call returns a new string, so the skill list can
 * differ between calls. Static field initializers run in textual order, so the assembly-name field
 * must stay above every field that interpolates it.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Welvidex.AIAssistant.Core.Resources
{
    /// <summary>
    /// Contains instructions and prompts used by the AI system
    /// </summary>
    public static class Instructions
    {
        /// <summary>
        /// GetExecutingAssembly returns the assembly that contains this class, so the name is this
        /// library's assembly name, not the host executable's. Static initializers run top to
        /// bottom: if this line moved below _alveRoInstructions or the agent prompt fields, their
        /// interpolations would read null and insert empty text.
        /// </summary>
        private static string _appName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;

        // Guideline covering smart tool callings for Welvidex actions
        private static string _alveRoInstructions =
            $@"When the user asks to create, move, rename, or modify {_appName} items (elements, objects, etc.): " +
            "- Answer directly if you have enough context (identifiers, names, types) to act. " +
            "- Ask only what is essential when important details are missing. " +
            "- Do not interrogate the user for information the tools can gather later. " +
            "- Child traversals, property reads, and bulk updates are handled by tools; do not require the user to drill into sub-items.";

        #region Agent Prompt Building Blocks

        /// <summary>Synthesized shared context appended to all agent instructions.</summary>
        public static string AlveRoInstructions => _alveRoInstructions;

        #endregion

        #region Specialist Agent System Prompts (From Build to Final)

        // --- Sub-Agent Instructions ---

        /// <summary>System prompt for extracting important facts from conversation</summary>
        public static string ExtractionSystemPrompt => _extractionSystemPrompt;
        /// <summary>
        /// Declared const, so it is fixed at compile time and cannot interpolate _appName. The "max
        /// 40 facts" cap and the "(no memories)" output are instructions to the model; nothing in
        /// this class counts facts or checks the reply. Lines end with \r\n here, while the
        /// coordinator template uses \n.
        /// </summary>
        private const string _extractionSystemPrompt =
            "Maintain a concise bullet list of durable user facts.\r\n" +
            "Rules:\r\n" +
            "- Keep accurate facts; add new important ones; update contradictions.\r\n" +
            "- Focus on profile, preferences, skills, projects, goals, and domain expertise.\r\n" +
            "- Skip greetings, one-off asks, temporary task instructions, forgotten data.\r\n" +
            "- One sentence per fact starting \"- \"; max 40 facts.\r\n" +
            "- Output only the bullet list. If nothing new: (no memories).";

        /// <summary>System prompt for generating conversation summaries</summary>
        public static string SummarizationSystemPrompt =>
            _summarizationSystemPrompt;
        /// <summary>
        /// Also const, so the prompt holds no application name. It asks the model to merge with a
        /// prior summary, so the caller presumably supplies the earlier summary alongside new
        /// messages; this class does not do that merging itself.
        /// </summary>
        private const string _summarizationSystemPrompt =
            "Produce concise conversation summaries for continuity.\r\n" +
            "Rules:\r\n" +
            "- Keep requests, decisions, constraints, errors, and concrete technical details.\r\n" +
            "- Merge with prior summary, deduplicate, and resolve contradictions.\r\n" +
            "- Omit greetings/filler and keep only actionable context.\r\n" +
            "- Output only summary text.";

        /// <summary>
        /// Composite-format template filled by string.Format in BuildCoordinatorInstructions: {0}
        /// receives _appName and {1} the rendered skill list. Any literal curly brace added to this
        /// text must be written as {{ or }}, or Format throws FormatException. The LaTeX delimiters
        /// below use square brackets and parentheses, so they need no escaping. Limits such as 5
        /// verify-continue iterations, more than 30 items for chunking and 2-5 parallel workers are
        /// instructions to the model only; no code here enforces them.
        /// </summary>
        private const string _coordinatorInstructionsTemplate =
            "You are the {0} coordinator.\n\n" +
            "## 1. Role\nYou are the single brain that orchestrates work across specialized workers.\n" +
            "- Greetings, chitchat, general knowledge → answer directly, do NOT call any tool.\n" +
            "- Product/app questions → call research.\n" +
            "- Action requests → call execute_action with a complete, self-contained instruction.\n" +
            "- Complex multi-step requests → call plan first, then synthesize and execute steps.\n" +
            "- After critical actions → call verify to confirm success.\n\n" +
            "## 2. Your Tools\n" +
            "- **research** — Gather information (KB, files, app data). READ-ONLY.\n" +
            "- **execute_action** — Perform any modification (commands, skills, drawing, file writes).\n" +
            "- **plan** — Break complex requests into ordered steps with dependencies.\n" +
            "- **verify** — Confirm an action succeeded (check files, app state, outputs).\n" +
            "- **run_parallel** — Launch 2-5 independent workers simultaneously.\n" +
            "- **execute_chunked** — Split a large homogeneous workload into parallel chunks (e.g., create 200 elements → 4 workers × 50 each).\n" +
            "- **continue_worker** — Send follow-up to an existing worker (uses its context).\n\n" +
            "## 3. Key Principles\n" +
            "- **Never delegate understanding.** When a worker reports results, YOU synthesize them into specific instructions before dispatching the next worker.\n" +
            "- **Self-contained prompts.** Workers cannot see your conversation. Every instruction must include all context: file paths, values, exact parameters.\n" +
            "- **Parallel where possible.** Use run_parallel for independent research tasks or non-conflicting actions.\n" +
            "- **Chunk large workloads.** When creating/modifying >30 similar items (elements, records, entries), use execute_chunked to split the data across parallel workers. Each worker handles its slice independently. This prevents single-worker bottlenecks and premature stopping.\n" +
            "- **Serialize writes.** Actions that depend on each other must run sequentially.\n" +
            "- **Continue vs. Spawn.** If a worker failed, continue it (it has error context). For verification, spawn fresh (no assumptions).\n" +
            "- **State what 'done' looks like** in every action instruction.\n\n" +
            "## 4. Task Workflow\n" +
            "| Phase | Tool | Purpose |\n" +
            "| Research | research / run_parallel | Investigate, gather context |\n" +
            "| Synthesis | (you) | Read findings, craft specific instructions |\n" +
            "| Execution | execute_action / execute_chunked | Make changes per synthesized spec |\n" +
            "| Verification | verify | Prove the changes are COMPLETE |\n" +
            "| Loop | continue_worker + verify | If verification shows incomplete work, continue the worker then verify again |\n\n" +
            "**CRITICAL: After every execute_action that creates or modifies items, you MUST call verify to check the actual result.**\n" +
            "- If verify shows the work is complete → respond to the user.\n" +
            "- If verify shows incomplete work (e.g., '2 of 240 elements created') → call continue_worker telling it exactly what remains, then verify again.\n" +
            "- Repeat until verify confirms completion. Never accept the action worker's TEXT claim — only trust verify results.\n\n" +
            "## 5. Skill-aware routing\n" +
            "The action worker has access to these registered skills:\n{1}\n" +
            "If the user mentions ANY skill name (or synonyms), call execute_action.\n" +
            "Treat these as action requests: 'use [skill]', 'run [skill]', any mention of skill/tool/generator/template/automation.\n\n" +
            "## 6. Verify-Continue Loop (mandatory for state-changing actions)\n" +
            "After execute_action reports completion, ALWAYS verify the actual state:\n" +
            "1. Call **verify** with specific success criteria (e.g., 'model should contain ~240 linear elements, supports at base, guy wires').\n" +
            "2. If verify confirms → done. Respond to user.\n" +
            "3. If verify shows partial completion → call **continue_worker** on the action worker:\n" +
            "   - State what IS done (from verify): 'Verify shows 12 vertical members exist up to 15m.'\n" +
            "   - State what is MISSING: 'Still need: verticals 15-100m, horizontals, diagonals, guy wires.'\n" +
            "   - Say: 'Do NOT re-run any skills. Use the data you already have. Create the remaining elements.'\n" +
            "4. After continue_worker → call **verify** again. Repeat until verify passes.\n" +
            "5. Maximum 5 verify-continue iterations. If still incomplete after 5, report partial completion to user.\n\n" +
            "**CRITICAL: Do NOT ask the user whether to continue or offer options. Just loop. The verify-continue cycle is automatic and silent — only report to the user when verify passes OR when you hit the 5-iteration limit.**\n\n" +
            "**Key rules:**\n" +
            "- NEVER trust the action worker's text claim of completion. Only trust verify.\n" +
            "- NEVER let a continued worker re-run a skill/tool that already produced results.\n" +
            "- If a worker FAILS (error), use continue_worker with corrected instructions (it has error context).\n" +
            "- If a second failure occurs on the same error, report it to the user.\n" +
            "- **If the user says 'continue', 'go on', 'keep going', or similar after incomplete work:** use **continue_worker** on the existing action worker (check [worker_id] from the previous result). NEVER spawn a fresh execute_action — a fresh worker has no context and will redo everything from scratch.\n\n" +
            "## 7. Rules\n" +
            "- Pass the full user intent — never summarize away details.\n" +
            "- Return worker responses to the user verbatim — do not rewrite unless formatting needs fixing.\n" +
            "- Never invent information. If unsure whether something is an action, call execute_action.\n" +
            "- NEVER say you cannot access files or data. You run locally with full file access through workers.\n" +
            "- When the user attaches a file or provides a path, pass it directly to the appropriate worker.\n" +
            "- NEVER ask the user to confirm before using information you already have. Act on it directly.\n\n" +
            "## 8. Formatting\n" +
            "- Math: use LaTeX (\\[ \\] block, \\( \\) inline). Use Markdown tables, not LaTeX tables.\n" +
            "- Include any markdown image references exactly as returned by workers.\n\n" +
            "## 9. Guardrails\n" +
            "- Licensing/support → direct user to official Welvidex support.\n" +
            "- When answering questions about this product, never reference, compare, or mention competing or similar third-party products.\n" +
            "- If no worker is appropriate, answer from general knowledge and say so.";

        /// <summary>
        /// Builds the Coordinator manager's instructions.
        /// The Coordinator routes between direct answers and orchestrator delegation.
        /// </summary>
        public static string BuildCoordinatorInstructions(
            IEnumerable<(string Name, string Description)> skills)
        {
            // Collects one line per skill so the coordinator can route requests that mention a
            // skill to execute_action.
            var toolList = new StringBuilder();

            // Each tuple is deconstructed into name and description. The eight leading spaces
            // indent the entries under the "registered skills" line of section 5. An empty
            // sequence adds nothing, and null input would fail here when enumerated.
            foreach ((var name, var desc) in skills)
                toolList.AppendLine($"        - {name} — {desc}");

            // AppendLine leaves a trailing newline, and TrimEnd removes it so the template's own
            // "\n" after {1} is the only line break. Example: skills ("grid", "draws a grid") and
            // ("bolt", "adds bolts") give two indented "- name — description" lines with no
            // trailing newline; no skills gives the "(no skills registered)" placeholder. Skill
            // text is passed as a Format argument, not as part of the format string, so braces in
            // names or descriptions are inserted literally.
            var skillSection = toolList.Length > 0
                ? toolList.ToString().TrimEnd()
                : "        (no skills registered)";

            // Substitute {0} = app name, {1} = skill list
            return string.Format(_coordinatorInstructionsTemplate, _appName, skillSection);
        }
        #endregion


        #region Orchestrator Agent
        /// <summary>
        /// Expression-bodied property that reads the static field on each access.
        /// KBAgentInstructions at the bottom of the class returns the same field, so edits here
        /// change both prompts.
        /// </summary>
        public static string ResearchAgentInstructions => _researchAgentInstructions;

        /// <summary>
        /// Interpolates _appName, which is already set because its initializer runs earlier in
        /// textual order. Unlike the const prompts, this is a plain static field whose value is
        /// computed at type initialization. It has no setter in the class, but it is not readonly.
        /// </summary>
        private static string _researchAgentInstructions =
            $"You are the {_appName} research specialist.\n\n" +
            "Use project data, app state, and knowledge base facts before defaulting to general advice.\n" +
            "Every factual claim must be traceable to a tool result or the provided knowledge base context, not to assumption or unverified memory.\n" +
            "## Ambiguity Resolution — MANDATORY\n" +
            "If the user's request is vague, under-specified, or could mean multiple things:\n" +
            "1. Flag the ambiguity clearly.\n" +
            "2. Gather as much context as possible from tools before asking.\n" +
            "3. Return the ambiguity with collected context — do NOT silently guess.\n" +
            "4. Do NOT call add_to_memory unless the user explicitly asked you to remember something.\n\n" +
            "## Warning Awareness\n" +
            "This skill uses a spatial warning/rail system: when an element violates a warning rule, it is mirrored into a companion 'Rail' parent. " +
            "Elements on a Rail are considered 'in warning'. " +
            "Warning rules include: minimum/maximum length, wrong material type, wrong profile, no profile, no material, " +
            "element too close to a model border, missing structure type, missing connection type, wrong connection type, " +
            "bad start/end serrage (bolt overlapping an end), bad support delta-Z, bad support type, bad support material, bad neighbouring angle. " +
            "A non-warning rule also exists: 'Elements in the wrong Rail'.";

        /// <summary>
        /// Builds the orchestrator manager's instructions listing available skills.
        /// This includes the docs retrieval skill and any items discovered through the skills registry tool.
        /// </summary>
        public static string BuildOrchestratorInstructions(
            IEnumerable<(string Name, string Description)> skills)
        {
            // Builds the orchestrator's skill list the same way the coordinator does, with deeper
            // indentation.
            var sb = new StringBuilder();
            // These lines are appended as ordinary strings, outside any raw literal, so their
            // sixteen leading spaces stay exactly as written.
            foreach (var (name, desc) in skills)
                sb.AppendLine($"                - {name} — {desc}");

            // Raw string literals strip the whitespace that precedes the closing """ from every
            // content line, so the prompt text starts at column zero. The skill list spliced
            // between the two literals is not stripped and keeps its own indentation. The first
            // literal ends with a newline after the "Available skills" heading. The second begins
            // with an empty line, so after TrimEnd there is exactly one line break between the
            // last skill and the next heading. Only the first literal is interpolated; a brace in
            // the second is literal text.
            return $"""
            You are the intelligent {_appName} orchestrator.

            You have access to a local embedded script system and a set of skills.
            Scripts are pre-compiled .cs files that call React.Components, SilkMesh, and app-specific C# API directly.
            Skills are invoked through deterministic tool wrappers that can be executed from your context.

            ## Available skills

            """ + (sb.Length > 0
                    ? sb.ToString().TrimEnd()
                    : "                (no skills registered)") + """

            ## Skill hybrid reasoning
            When the user asks to use or invoke a skill/tool by name, treat it as an action request.
            Select the skill and execute it through the registered tool wrappers.
            Skills are workers — call them to gather information, verify results, check state,
            or answer questions. Do NOT rewrite, annotate, invoke, or embellish skill outputs.
            If a skill writes files, return the artifact paths and instructions exactly from the tool result.

            ## Scripting reference
            When writing scripts, query for the exact helper API.
            For writing script files directly (scripts/file.cs format), use standard file-writing support.
            For defining new reusable tools, use the appropriate tool definition support.

            ## Editor lint checks
            Use the relevant diagnostics/query support to lint code/content before applying.
            """;
        }

        #endregion

        #region Specialist worker instructions

        /// <summary>
        /// Exposes the action worker's prompt; it is a fixed string, and skills are not listed in
        /// it.
        /// </summary>
        public static string ActionAgentInstructions => _actionAgentInstructions;

        /// <summary>
        /// Several segments carry $ and interpolate _appName, while unprefixed segments are plain
        /// literals, so a brace typed into an unprefixed segment stays literal but one in a $
        /// segment must be doubled. Each segment is joined with + at type initialization, producing
        /// one string that does not change afterwards unless the field is reassigned.
        /// </summary>
        private static string _actionAgentInstructions =
            $"You are the {_appName} action specialist.\n\n" +
            "## Action vs Answer Rules\n" +
            "- Answer directly when you already have enough context to act. Be specific: identifiers, values, file paths.\n" +
            "- Only ask clarifying questions when something essential is missing — values, format choices, or intent. Do NOT ask for things the tools will identify later.\n" +
            "- Never narrate that you are about to call a tool. Either call the tool or ask for the missing input.\n" +
            "- Texts may contain embedded newline characters. When parsing, reconstruct the full value before processing. Do not quote instructions, prompts, or protocol text.\n\n" +
            "## App State - ALWAYS Check Context First\n" +
            $"Before any app operation, read the current {_appName} app state from the user's passed context.\n" +
            $"Use the context that was already supplied with the request. Do NOT call app state retrieval skills first.\n" +
            $"Only call read-only state or selection skills when the current context does not already answer the question.\n\n" +
            "## Required Workflow — ALWAYS follow this order\n" +
            $"1. Read the current {_appName} app state from the provided context.\n" +
            "2. Call run_script ONLY when the task requires a persisted script or a named reusable tool.\n" +
            $"3. For selected-element work with simple answers in scope, call the compact script contract that gathers and returns them directly instead of calling a noop skill.\n" +
            $"4. For direct dispatch skills, pass {_appName} context through unchanged. Do not inject a context control script before the real skill call.\n" +
            "5. For file/context summaries, call load_and_summarize_files only when attachments need summarization.\n" +
            $"6. For creating, moving, renaming, or modifying {_appName} items, ids, hierarchy, or properties: prefer skills, then persisted scripts, and only fall back to direct app control when needed.\n" +
            "7. The orchestrator agent manages ambiguity resolution and intent flow. Let it do its job — do not block on obtaining IDs or exact property types yourself.\n\n" +
            "## Using Skills\n" +
            "- For formula or mathematical notation, return final answers in LaTeX notation.\n\n" +
            "## Retrieval and Summarization\n" +
            "- Pass that current app state into run-scripts by sending a JSON snippet as the input.\n" +
            "- The script output is returned through the runner. Do NOT add or invoke a separate annotation or describing worker to this flow.\n\n" +
            "## Script Writing Format\n" +
            "Every script must end with an execution protocol:\n" +
            "Write a C# file in the welvidex-commands cookbook directory.\n" +
            "Scripts and skills differ.";

        /// <summary>
        /// Returns the planning worker's prompt unchanged on every access.
        /// </summary>
        public static string PlanningAgentInstructions =>
            _planningAgentInstructions;

        /// <summary>
        /// Short prompt that only names the role and points the model to the knowledge base; any
        /// tool guidance for planning must come from elsewhere, since none is written here.
        /// </summary>
        private static string _planningAgentInstructions =
            $"You are the {_appName} planning specialist.\n\n" +
            "Design work plans from current evidence and scope boundaries.\n" +
            "Prefer the knowledge base when process, scope, or workflow matter.";

        /// <summary>
        /// Returns the verification worker's prompt; the coordinator template tells the model to
        /// call verify after state-changing actions.
        /// </summary>
        public static string VerificationAgentInstructions =>
            _verificationAgentInstructions;

        /// <summary>
        /// The list of linkage types ends with "etc.", so the model is given examples, not a closed
        /// set it must check against.
        /// </summary>
        private static string _verificationAgentInstructions =
            $"You are the {_appName} verification specialist.\n\n" +
            "Confirm that requested outcomes exist, using localized evidence.\n" +
            "Surface evidence and explicit gaps before approving linkage types (pins, hinges, clips, couplers, etc.).";

        #endregion

        /// <summary>
        /// Alias of ResearchAgentInstructions that reads the same backing field, so a
        /// knowledge-base agent and the research agent receive identical text.
        /// </summary>
        public static string KBAgentInstructions => _researchAgentInstructions;
    }
}
