#!/bin/bash
# Prepares a new Debian machine for the build and the tests; run as root.
set -euo pipefail
export DEBIAN_FRONTEND=noninteractive
apt-get update -qq
apt-get install -y -qq mono-devel libgdiplus xvfb xauth fonts-dejavu-core fonts-liberation >/dev/null
