# Sourced by test.sh and start.sh: installs what VideoLive needs (as root, once) and gives it a display.
# Mono runs the net48 program; FFmpeg 7.1's libraries, which FFmpeg.AutoGen 7.1.1 loads, come from Debian 13.
packages="mono-complete libgdiplus xvfb xdotool gcc libx11-dev fonts-wqy-microhei"
if ! dpkg -s $packages libavformat61 libswscale8 ffmpeg >/dev/null 2>&1; then
  export DEBIAN_FRONTEND=noninteractive
  apt-get update -qq
  apt-get install -y -qq --no-install-recommends $packages >/dev/null
  mirror=$(sed -n 's/^URIs: *//p' /etc/apt/sources.list.d/debian.sources | head -n 1)
  echo "deb $mirror trixie main" > /etc/apt/sources.list.d/trixie.list
  printf 'Package: *\nPin: release n=trixie\nPin-Priority: 100\n' > /etc/apt/preferences.d/trixie
  apt-get update -qq
  apt-get install -y -qq --no-install-recommends -t trixie libavformat61 libswscale8 ffmpeg >/dev/null
fi
if [ -z "${DISPLAY:-}" ]; then
  export DISPLAY=:99
  xdotool getdisplaygeometry >/dev/null 2>&1 || { Xvfb :99 -screen 0 1280x720x24 >/dev/null 2>&1 & sleep 2; }
fi
