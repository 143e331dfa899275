{
  "outflow": false,
  "timeoutflow": false,
  "df_num": 3,
  "duration": 20,
  "seed": 0,
  "mp4": [
    "http://mpv.tormezo.net/mp4/8b3e1c0d5a7f4e29b6c1d2e3f4a5b6c7_1.mp4",
    "http://mpv.tormezo.net/mp4/8b3e1c0d5a7f4e29b6c1d2e3f4a5b6c7_2.mp4",
    "http://mpv.tormezo.net/mp4/8b3e1c0d5a7f4e29b6c1d2e3f4a5b6c7_3.mp4"
  ],
  "filesize": [
    2048,
    4096,
    12288
  ]
}