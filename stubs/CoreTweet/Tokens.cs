namespace CoreTweet { }
