using System;
using System.Collections.Generic;

namespace Lorlato.Core.Models;

/// <summary>
/// Represents a pre-configured preset for an OpenAI-compatible fallback endpoint.
/// Covers community, cloud, decentralized, and local OpenAI-compatible endpoints.
/// </summary>
public record FallbackProviderPreset(
    string Name,            // Unique identifier (e.g. "DeepInfra", "Nebius")
    string DisplayName,     // Human-readable display title
    string BaseUrl,         // Endpoint base URL (e.g. "https://api.deepinfra.com/v1/openai")
    string DefaultModel,    // Default selected model (e.g. "deepseek-ai/DeepSeek-V3")
    string RecommendedModels, // Comma-separated list of recommended models
    string ApiKeyEnvVar,    // Environment variable (e.g. "DEEPINFRA_API_KEY")
    string Category)        // Category label (e.g. "Cloud", "Decentralized", "Edge", "Local")
{
    /// <summary>
    /// The canonical list of supported OpenAI-compatible fallback presets.
    /// </summary>
    public static readonly IReadOnlyList<FallbackProviderPreset> AllPresets = new List<FallbackProviderPreset>
    {
        // --- Cloud Gateways & Aggregators ---
        new("OpenRouter", "OpenRouter (200+ Unified Models)", "https://openrouter.ai/api/v1", "anthropic/claude-3.7-sonnet", "anthropic/claude-3.7-sonnet, deepseek/deepseek-r1, meta-llama/llama-3.3-70b-instruct, openai/gpt-4o", "OPENROUTER_API_KEY", "Cloud"),
        new("DeepInfra", "DeepInfra (Ultra Low-Cost Serverless)", "https://api.deepinfra.com/v1/openai", "deepseek-ai/DeepSeek-V3", "deepseek-ai/DeepSeek-V3, deepseek-ai/DeepSeek-R1, meta-llama/Meta-Llama-3.1-70B-Instruct, Qwen/Qwen2.5-Coder-32B-Instruct", "DEEPINFRA_API_KEY", "Serverless"),
        new("Fireworks", "Fireworks AI (Fast Inference)", "https://api.fireworks.ai/inference/v1", "accounts/fireworks/models/deepseek-v3", "accounts/fireworks/models/deepseek-v3, accounts/fireworks/models/deepseek-r1, accounts/fireworks/models/llama-v3p3-70b-instruct", "FIREWORKS_API_KEY", "Fast Inference"),
        new("Together", "Together AI (Open Source GPU Cloud)", "https://api.together.xyz/v1", "deepseek-ai/DeepSeek-V3", "deepseek-ai/DeepSeek-V3, deepseek-ai/DeepSeek-R1, meta-llama/Llama-3.3-70B-Instruct-Turbo", "TOGETHER_API_KEY", "Cloud"),
        new("Groq", "Groq Cloud (LPU Ultra-Fast Streaming)", "https://api.groq.com/openai/v1", "llama-3.3-70b-versatile", "llama-3.3-70b-versatile, deepseek-r1-distill-llama-70b, qwen-2.5-coder-32b", "GROQ_API_KEY", "Fast Inference"),
        new("Gemini", "Google Gemini (OpenAI Compatible Endpoint)", "https://generativelanguage.googleapis.com/v1beta/openai/", "gemini-2.0-flash", "gemini-2.0-flash, gemini-2.5-pro, gemini-2.0-flash-thinking-exp", "GEMINI_API_KEY", "Frontier"),
        new("Claude", "Anthropic Claude (OpenAI Gateway)", "https://api.anthropic.com/v1", "claude-3-7-sonnet-20250219", "claude-3-7-sonnet-20250219, claude-3-5-sonnet-20241022, claude-3-5-haiku-20241022", "ANTHROPIC_API_KEY", "Frontier"),
        new("OpenAI", "OpenAI Direct", "https://api.openai.com/v1", "gpt-4o", "gpt-4o, gpt-4o-mini, o1, o3-mini", "OPENAI_API_KEY", "Frontier"),
        new("Perplexity", "Perplexity AI (Online Search Augmented)", "https://api.perplexity.ai", "sonar-pro", "sonar-pro, sonar, sonar-reasoning", "PERPLEXITY_API_KEY", "Search Augmented"),
        new("Mistral", "Mistral AI / La Plateforme", "https://api.mistral.ai/v1", "mistral-large-latest", "mistral-large-latest, codestral-latest, mistral-small-latest", "MISTRAL_API_KEY", "Cloud"),
        new("xAI", "xAI (Grok)", "https://api.x.ai/v1", "grok-2-latest", "grok-2-latest, grok-2-mini", "XAI_API_KEY", "Frontier"),
        new("Cohere", "Cohere Enterprise", "https://api.cohere.com/v2", "command-r-plus", "command-r-plus, command-r", "COHERE_API_KEY", "Enterprise"),
        new("Cerebras", "Cerebras CS-3 (Wafer-Scale 2000+ tps)", "https://api.cerebras.ai/v1", "llama3.3-70b", "llama3.3-70b, llama3.1-8b", "CEREBRAS_API_KEY", "Fast Inference"),
        new("SambaNova", "SambaNova Systems (DataScale SN40L)", "https://api.sambanova.ai/v1", "Meta-Llama-3.3-70B-Instruct", "Meta-Llama-3.3-70B-Instruct, DeepSeek-R1-Distill-Llama-70B", "SAMBANOVA_API_KEY", "Fast Inference"),
        new("Novita", "Novita AI (Scalable GPU Edge)", "https://api.novita.ai/v3/openai", "deepseek/deepseek-v3", "deepseek/deepseek-v3, deepseek/deepseek-r1, meta-llama/llama-3.3-70b-instruct", "NOVITA_API_KEY", "Serverless"),
        new("SiliconFlow", "SiliconFlow (SiliconCloud)", "https://api.siliconflow.cn/v1", "deepseek-ai/DeepSeek-V3", "deepseek-ai/DeepSeek-V3, deepseek-ai/DeepSeek-R1, Qwen/Qwen2.5-Coder-32B-Instruct", "SILICONFLOW_API_KEY", "Cloud"),
        new("DeepSeek", "DeepSeek Direct API", "https://api.deepseek.com/v1", "deepseek-chat", "deepseek-chat, deepseek-reasoner", "DEEPSEEK_API_KEY", "Frontier"),
        new("Anyscale", "Anyscale Endpoints (Ray LLM)", "https://api.endpoints.anyscale.com/v1", "meta-llama/Meta-Llama-3-70B-Instruct", "meta-llama/Meta-Llama-3-70B-Instruct, mistralai/Mixtral-8x22B-Instruct-v0.1", "ANYSCALE_API_KEY", "Cloud"),
        new("OctoAI", "OctoAI Compute Service", "https://text.octoai.run/v1", "meta-llama-3-70b-instruct", "meta-llama-3-70b-instruct, mixtral-8x7b-instruct", "OCTOAI_API_KEY", "Cloud"),
        new("Lambda", "Lambda Labs (Cloud GPU Clusters)", "https://api.lambdalabs.com/v1", "hermes-3-llama-3.1-405b", "hermes-3-llama-3.1-405b, llama-3.1-70b-instruct", "LAMBDA_API_KEY", "Cloud"),
        new("Hyperbolic", "Hyperbolic Decentralized AI", "https://api.hyperbolic.xyz/v1", "deepseek-ai/DeepSeek-V3", "deepseek-ai/DeepSeek-V3, deepseek-ai/DeepSeek-R1, meta-llama/Meta-Llama-3.1-70B-Instruct", "HYPERBOLIC_API_KEY", "Decentralized"),
        new("Lepton", "Lepton AI (Production AI Service)", "https://api.lepton.ai/v1", "llama3-1-70b", "llama3-1-70b, deepseek-v3", "LEPTON_API_KEY", "Serverless"),
        new("Predibase", "Predibase (LoRA Fine-Tuned Serving)", "https://serving.predibase.com/v1", "solar-10.7b-instruct", "solar-10.7b-instruct, codellama-34b-instruct", "PREDIBASE_API_KEY", "Serverless"),
        new("Cloudflare", "Cloudflare Workers AI", "https://api.cloudflare.com/client/v4/accounts/{account}/ai/v1", "@cf/meta/llama-3.3-70b-instruct", "@cf/meta/llama-3.3-70b-instruct, @cf/deepseek-ai/deepseek-r1-distill-qwen-32b", "CLOUDFLARE_API_TOKEN", "Edge"),
        new("AzureOpenAI", "Microsoft Azure OpenAI Service", "https://{resource}.openai.azure.com/openai/deployments/{deployment}", "gpt-4o", "gpt-4o, gpt-4o-mini, o1", "AZURE_OPENAI_API_KEY", "Enterprise"),
        new("GitHubModels", "GitHub Models (Free Azure AI Tier)", "https://models.inference.ai.azure.com", "DeepSeek-R1", "DeepSeek-R1, gpt-4o, Phi-4, Meta-Llama-3.3-70B-Instruct", "GITHUB_TOKEN", "Cloud"),
        new("Replicate", "Replicate (OpenAI Proxy)", "https://openai-proxy.replicate.com/v1", "meta/meta-llama-3-70b-instruct", "meta/meta-llama-3-70b-instruct, deepseek-ai/deepseek-v3", "REPLICATE_API_TOKEN", "Serverless"),
        new("InferenceNet", "Inference.net (European GPU Sovereign)", "https://api.inference.net/v1", "deepseek-v3", "deepseek-v3, deepseek-r1, llama-3.3-70b", "INFERENCE_NET_API_KEY", "Sovereign"),
        new("MonsterAPI", "MonsterAPI (Decentralized Serverless)", "https://api.monsterapi.ai/v1", "llama-3-70b", "llama-3-70b, mistral-7b", "MONSTERAPI_KEY", "Serverless"),

        // --- Local Endpoints ---
        new("Ollama", "Ollama Local (Offline Private)", "http://localhost:11434/v1", "deepseek-r1:14b", "deepseek-r1:14b, llama3.3:70b, qwen2.5-coder:14b, codellama:13b", "none", "Local"),
        new("LMStudio", "LM Studio Local (Local GPU Server)", "http://localhost:1234/v1", "local-model", "local-model, deepseek-r1, hermes-3", "none", "Local"),
        new("vLLM", "vLLM Local Server (High-Throughput PagedAttention)", "http://localhost:8000/v1", "deepseek-ai/DeepSeek-V3", "deepseek-ai/DeepSeek-V3, meta-llama/Llama-3.3-70B-Instruct", "none", "Local"),
        new("LocalAI", "LocalAI (Self-Hosted Drop-In)", "http://localhost:8080/v1", "gpt-4", "gpt-4, llama-3, phi-3", "none", "Local"),
        new("LiteLLM", "LiteLLM Gateway (self-hosted, many providers behind one key)", "http://localhost:4000/v1", "peltetor-autorouter", "peltetor-autorouter, peltetor-code, peltetor-ask", "LITELLM_MASTER_KEY", "Local"),

        // --- Specialized Enterprise & Decentralized Inference ---
        new("Nebius", "Nebius AI Studio (European GPU Cloud)", "https://api.studio.nebius.ai/v1", "deepseek-ai/DeepSeek-V3", "deepseek-ai/DeepSeek-V3, Qwen/Qwen2.5-Coder-32B-Instruct, meta-llama/Llama-3.3-70B-Instruct", "NEBIUS_API_KEY", "Serverless"),
        new("Targon", "Targon (Bittensor Subnet 4)", "https://api.targon.com/v1", "deepseek-ai/DeepSeek-V3", "deepseek-ai/DeepSeek-V3, meta-llama/Llama-3.3-70B-Instruct", "TARGON_API_KEY", "Serverless"),
        new("Chutes", "Chutes (Bittensor Subnet 64)", "https://llm.chutes.ai/v1", "deepseek-ai/DeepSeek-V3", "deepseek-ai/DeepSeek-V3, Qwen/Qwen2.5-Coder-32B-Instruct", "CHUTES_API_KEY", "Serverless"),

        // --- LLM Gateways & Response Proxies ---
        new("Requesty", "Requesty Router (OpenAI-compatible Gateway)", "https://router.requesty.ai/v1", "anthropic/claude-3.7-sonnet", "anthropic/claude-3.7-sonnet, openai/gpt-4o, deepseek/deepseek-chat", "REQUESTY_API_KEY", "Gateway"),
        new("Portkey", "Portkey Gateway (Self-Hosted or Cloud)", "http://localhost:8787/v1", "gpt-4o-mini", "gpt-4o-mini, claude-3-7-sonnet, deepseek-chat", "PORTKEY_API_KEY", "Gateway"),

        // --- Hosted Servers ---
        new("OllamaCloud", "Ollama Cloud (Hosted, no local install)", "https://ollama.com/v1", "qwen2.5-coder:32b", "qwen2.5-coder:32b, deepseek-v3, llama3.3:70b", "OLLAMA_API_KEY", "Cloud"),
        new("OpenCodeZen", "OpenCode Zen (OpenAI-compatible)", "https://opencode.ai/zen/v1", "claude-sonnet-4", "claude-sonnet-4, gpt-4.1, deepseek-chat", "OPENCODE_API_KEY", "Frontier"),

        // --- Custom Configuration ---
        new("Custom", "Custom OpenAI-Compatible Endpoint", "https://api.example.com/v1", "custom-model", "custom-model", "CUSTOM_API_KEY", "Custom")
    };

    /// <summary>
    /// Returns the static AllPresets instance itself, so every caller shares one list and sees the
    /// same entries in the same declaration order. Nothing here checks that Name values are unique,
    /// so a lookup by Name relies on the list as written, where no two entries share a Name. To
    /// change a preset, a caller can use a record "with" expression, which yields a modified copy
    /// and leaves the shared entry untouched.
    /// </summary>
    public static IReadOnlyList<FallbackProviderPreset> GetDefaultPresets() => AllPresets;
}
