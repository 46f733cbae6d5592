namespace SoldaZa.Presentation.Monitoring;

/// <summary>Model ids the AI session chat offers.</summary>
public static class AiModelOption
{
    /// <summary>The default: GLM Flash through the same OpenRouter route as <see cref="AiChatDefaults.Model"/>.</summary>
    public const string GlmFlashId = "z-ai/glm-4.5-air";
}
