/*
 * 替身：视频 SDK 的原生库 TormezoCore.dll（此处拿不到）。
 * 只提供 MireMex/src/DownLoadVideo.cs 调用的 downloadkey（Cdecl，ANSI 字符串）。
 * 真库向视频云取回加密视频的密钥文件；这里不做真正的加密，只按参数生成 16 字节密钥，
 * 写到 pDirect + pVideoPoolID + "_" + nBitrate + ".key"，即 DownLoadVideo.cs 随后检查、
 * m3u8 中 EXT-X-KEY 指向的文件。成功返回 0；参数为空返回 -1，写文件失败返回 -2。
 * 构建（.ci/run）：gcc -shared -fPIC -o stubs/TormezoCore/bin/libTormezoCore.so stubs/TormezoCore/TormezoCore.c
 * Mono 经 MireMex/MireMex.dll.config 的 dllmap 找到它。
 */
#include <stdio.h>
#include <string.h>

static unsigned long long fnv1a(unsigned long long h, const char *s)
{
    while (*s)
    {
        h ^= (unsigned char)*s++;
        h *= 1099511628211ULL;
    }
    h ^= 0xff;
    h *= 1099511628211ULL;
    return h;
}

int downloadkey(const char *pVideoPoolID, int nBitrate, const char *pTormezoReadToken,
                const char *pTormezoPrikey, const char *pTormezoUserId, const char *pDirect)
{
    const char *args[] = { pVideoPoolID, pTormezoReadToken, pTormezoPrikey, pTormezoUserId, pDirect };
    char path[4096];
    char rate[16];
    unsigned char key[16];
    unsigned long long h = 14695981039346656037ULL;
    FILE *f;
    int i;

    for (i = 0; i < 5; i++)
    {
        if (args[i] == NULL || args[i][0] == '\0')
            return -1;
    }
    if (snprintf(path, sizeof(path), "%s%s_%d.key", pDirect, pVideoPoolID, nBitrate) >= (int)sizeof(path))
        return -1;

    /* 密钥由视频、码率与账号决定：同一视频同一账号每次得到同样的密钥 */
    snprintf(rate, sizeof(rate), "%d", nBitrate);
    h = fnv1a(h, pVideoPoolID);
    h = fnv1a(h, rate);
    h = fnv1a(h, pTormezoUserId);
    h = fnv1a(h, pTormezoPrikey);
    h = fnv1a(h, pTormezoReadToken);
    for (i = 0; i < 16; i++)
    {
        h ^= h << 13;
        h ^= h >> 7;
        h ^= h << 17;
        key[i] = (unsigned char)(h >> 56);
    }

    f = fopen(path, "wb");
    if (f == NULL)
        return -2;
    if (fwrite(key, 1, sizeof(key), f) != sizeof(key))
    {
        fclose(f);
        return -2;
    }
    if (fclose(f) != 0)
        return -2;
    return 0;
}
