/*
 * Holds CSS names for chat styling: two class selectors that scope rules to the chat root and to
 * text editors, and custom-property names for individual chat parts such as the message list,
 * user, assistant and error bubbles, submit area, empty-text title, suggestions and text edit.
 */
namespace DevExpress.AIIntegration.Wpf.Chat.Internal {
    static class ChatColorConstants { 
        /// <summary>
        /// Selectors keep their leading dot, so they can be written straight into a CSS rule.
        /// </summary>
        public const string ChatRootSpecificity = ".dxbl-chatui-root";        
        public const string TextEditSpecificity = ".dxbl-text-edit";        
        /// <summary>
        /// Variable names keep the leading double dash that CSS custom properties require.
        /// </summary>
        public const string MessageListBackground = "--dxbl-chatui-messagelist-bg";
        public const string MessageForeground = "--dxbl-chatui-message-color";
        public const string UserBubbleBackground = "--dxbl-chatui-message-user-bg";
        public const string UserBubbleForeground = "--dxbl-chatui-message-user-color";
        public const string ErrorBubbleBackground = "--dxbl-chatui-message-error-bg";
        public const string SubmitAreaBackground = "--dxbl-chatui-submitarea-bg";
        public const string EmptyTextTitleColor = "--dxbl-chatui-empty-text-title-color";
        public const string SuggestionItemTitleColor = "--dxbl-chatui-suggestion-item-title-color";
        public const string SuggestionItemTextColor = "--dxbl-chatui-suggestion-item-text-color";
        public const string TextEditBackground = "--dxbl-text-edit-bg";
        public const string TextEditForeground = "--dxbl-text-edit-color";
        public const string AssistantBubbleBackground = "--dxbl-chatui-message-assistant-bg";
    }
}
