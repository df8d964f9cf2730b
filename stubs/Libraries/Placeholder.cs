namespace ModernHttpClient { }
