{
  "outflow": false,
  "timeoutflow": false,
  "df_num": 2,
  "duration": 16,
  "seed": 1,
  "hls": [
    "http://hls.tormezo.net/hls/4d2a9f6e1b8c4a7d9e3f2c1b0a9d8e7f_1.m3u8",
    "http://hls.tormezo.net/hls/4d2a9f6e1b8c4a7d9e3f2c1b0a9d8e7f_2.m3u8"
  ],
  "packageUrl": [
    "http://hls.tormezo.net/package/4d2a9f6e1b8c4a7d9e3f2c1b0a9d8e7f_1.zip",
    "http://hls.tormezo.net/package/4d2a9f6e1b8c4a7d9e3f2c1b0a9d8e7f_2.zip"
  ],
  "tsfilesize": [
    2890,
    5450
  ]
}